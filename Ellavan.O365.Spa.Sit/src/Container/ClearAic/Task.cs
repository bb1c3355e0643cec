/*
 * Clears cached AIC host data for one container whose AIC is switched off. PerformActionInternal
 * resolves all container configurations, looks up the target container and passes both to
 * ClearAicCacheForContainer. Failing to resolve the configurations or to find the container aborts
 * the task with OperationCanceledException; an error while clearing is recorded as a container
 * warning instead, and otherwise success is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.O365.Spa.Sit.AIC;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.ClearAic
{
    internal class Task : NoReportTask<Arguments>
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        
        protected override void TaskAction(
            Arguments arg,
            IStatusRegistrator status,
            CancellationToken cancellationToken)
        {
            PerformActionInternal(arg, status, cancellationToken);
        }

        private void PerformActionInternal(
            Arguments arg,
            IStatusRegistrator status,
            CancellationToken cancellationToken)
        {
            const global::Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskManager.Context context = global::Ellavan.Spa.Common.Sit.Task.Container.ContainerTaskManager.Context.ClearAic;
            
            if (!arg.ContainerConfigurationProvider.TryGet(out var configurations, out var exception))
            {
                throw new OperationCanceledException(WorkingUnitResourceHelper.GetString("ResolveContainerFailed"), exception);
            }

            if (!configurations.TryGetValue(arg.ContainerId, out var containerConfiguration))
            {
                throw new OperationCanceledException(WorkingUnitResourceHelper.GetString("ResolveContainerFailed"), exception);
            }

            try
            {
                ClearAicCacheForContainer(containerConfiguration, arg.ContainerConfigurationProvider.Get());
                status.AddContainerSucceeded(context.ToString(), arg.ContainerId);
            }
            catch (Exception e)
            {
                status.AddContainerWarning(context.ToString(), arg.ContainerId, e);
            }
        }

        private void ClearAicCacheForContainer(ContainerConfiguration container, Dictionary<Guid, ContainerConfiguration> containerConfigurations)
        {
            // Only containers with AIC switched off are cleared; for an enabled container the
            // method returns without doing anything, and the caller still records success.
            if (container.AicEnabled == false)
            {
                // Clear aic caches related to containers with aic switched off
                Snapshot.AIC.Cache.ItemToAicHostCacheHelper.UpdateCachePriority(containerConfigurations);

                // The cache priority is updated from all configurations before the cache is
                // opened, and the using block disposes the cache created by the factory once
                // cleaning ends.
                using (var itemToAicHostCache = Snapshot.AIC.Cache.ItemToAicHostCacheHelper.GetAicHostCacheFactory().Create())
                {
                    Log.Info("Start clearing outdated AIC hosts cache.");
                    // Maps each container id, as a string, to the set of its item configuration
                    // keys, so a container with items k1 and k2 becomes one entry holding {k1,
                    // k2}.
                    Dictionary<string, HashSet<HostItemKey>> containerItemKeysHashMap =
                            containerConfigurations.ToDictionary(
                                id => id.Key.ToString(),
                                id => id.Value.ItemConfigurationMap.Select(x => x.Key).ToHashSet()
                                );

                    // Candidates are computed across all containers, then narrowed to entries
                    // whose key belongs to this container, so cached hosts of other containers are
                    // left untouched.
                    Dictionary<HostItemKey, CachedAicHost> itemsToRemove = AicCleaner.GetItemsToRemove(itemToAicHostCache, containerItemKeysHashMap, containerConfigurations)
                                               .Where(x => x.Key.ContainerId == container.Id)
                                               .ToDictionary(x => x.Key, x => x.Value);
                    // The database removal is skipped entirely when nothing matched.
                    if (itemsToRemove.Any())
                        AicCleaner.RemoveAicDataFromDb(itemsToRemove, container.AicReportingSettings, itemToAicHostCache);

                    Log.Info("Completed clearing outdated AIC hosts cache.");
                }
            }
        }
    }
}
