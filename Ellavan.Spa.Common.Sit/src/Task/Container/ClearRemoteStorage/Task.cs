/*
 * Deletes container sessions that are older than the configured retention period and reports the
 * result to the status registrator. The configuration and the session catalog are read through the
 * providers in the arguments, and a cutoff time is computed from them. Each older session is then
 * deleted and its key is added to the report. An error on one session is gathered and does not
 * stop the remaining deletions.
 */
using System;
using System.Threading;
using Ellavan.Common.SitLib.Upload;
using Ellavan.Spa.Common.Loader;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage
{
    internal class Task : FullTask<Arguments, Report>
    {
        protected override void TaskAction(Arguments args, ref Report report, IStatusRegistrator statusRegistrator,
            CancellationToken cancellationToken)
        {
            // If either provider cannot supply its value, the task ends with
            // OperationCanceledException, with the provider's exception as the inner exception,
            // before anything is deleted.
            if (!args.ConfigurationProvider.TryGet(out var configuration, out var exception))
                throw new OperationCanceledException("Can't read the configuration", exception);
            
            if (!args.ContainerSessionsProvider.TryGet(out var containerSessions, out exception))
                throw new OperationCanceledException("Can't read container sessions", exception);

            var removeSessionsFromDate = GetRemoveSessionsFromDate(configuration.RemoteStorageSettings);
            var failures = new System.Collections.Generic.List<Exception>();
            foreach (var time in containerSessions.Items.Keys)
            {
                // This check sits outside the try block, so a cancellation leaves the loop instead
                // of being caught and counted as a failure.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    if (time >= removeSessionsFromDate)
                        continue;
                    containerSessions.Delete(time);
                    // A key is recorded only after Delete returns, so the report lists only the
                    // sessions that were actually removed.
                    report.RemovedSessions.Add(time);
                }
                catch (Exception e)
                {
                    failures.Add(e);
                }
            }
            
            // If any deletion failed, the whole container is marked failed with all the errors
            // wrapped in one AggregateException; otherwise it is marked succeeded.
            if (failures.Count > 0)
                statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.ClearRemoteStorage.ToString(), args.ContainerId, new AggregateException(failures));
            else statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.ClearRemoteStorage.ToString(), args.ContainerId);
        }

        /// <summary>
        /// For example, a RetentionPeriod of 3 gives a cutoff three months before the current UTC
        /// time, so sessions keyed at or after that moment are kept.
        /// </summary>
        static DateTime GetRemoveSessionsFromDate(RemoteStorageSettings remoteStorageSettings)
            => DateTime.UtcNow.AddMonths(-remoteStorageSettings.RetentionPeriod);
    }
}
