/*
 * Prunes cached data that belongs to containers no longer configured. TaskAction holds the task
 * lock policy for the whole run. PerformActionInternal resolves the configurations, aborting with
 * OperationCanceledException if that fails, then calls ClearCaches and records a common success,
 * or a common warning if clearing throws. ClearCaches refreshes the impersonation cache and
 * removes persisted collection data whose container id is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Container.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Data;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Account;
using Ellavan.Spa.Common.Sit.Code;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;
using static Ellavan.Spa.Common.Utils;

namespace Ellavan.O365.Spa.Sit.Container.ClearCaches
{
    internal class Task : NoReportTask<Arguments>
    {
        protected override void TaskAction(
            Arguments arg,
            IStatusRegistrator status,
            CancellationToken cancellationToken)
        {
            using (new AutoLock(arg.TaskLockPolicy))
            {
                PerformActionInternal(arg, status, cancellationToken);
                return;
            }
        }

        private void PerformActionInternal(
            Arguments arg,
            IStatusRegistrator status,
            CancellationToken cancellationToken)
        {
            const global::Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskManager.Context context = global::Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskManager.Context.ClearCaches;
            
            if (!arg.ContainerConfigurationProvider.TryGet(out var configurations, out var exception))
            {
                throw new OperationCanceledException(WorkingUnitResourceHelper.GetString("ResolveContainerFailed"), exception);
            }

            try
            {
                ClearCaches(arg.ImpersonationCache, arg.CollectionDataPersistentDictionary, configurations, cancellationToken);
                status.AddCommonSucceeded(context.ToString());
            }
            catch (Exception e)
            {
                status.AddCommonWarning(context.ToString(), e);
            }
        }
        
        private void ClearCaches(
            ImpersonationCache impersonationCache,
            IPersistentKeyedCollection<Guid, CollectionData> cache,
            Dictionary<Guid, ContainerConfiguration> configurations,
            CancellationToken cancellationToken)
        {
            impersonationCache.Refresh();

            // The collection stays locked while stale keys are computed, removed and saved.
            using (new AutoLock(cache))
            {
                // Keys are copied to a list before removal so the collection is not modified while
                // being enumerated; cached keys {A, B, C} with configured {A} give B and C.
                List<Guid> keysForRemove = cache.Keys.Except(configurations.Keys).ToList();

                foreach (Guid id in keysForRemove)
                {
                    cache.Remove(id);
                }

                // Saving happens only when something was removed; a cancellation request throws
                // before the save, so this call does not persist its removals.
                if (keysForRemove.Any())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    cache.Save();
                }
            }
        }
    }
}
