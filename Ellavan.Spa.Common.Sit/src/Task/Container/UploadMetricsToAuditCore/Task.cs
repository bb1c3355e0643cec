/*
 * Uploads a container's latest zero-session snapshots to the audit core through the proxy
 * controller, together with item ids gathered from the whole zero session. The latest holders are
 * collected while being locked for upload, then passed with the container id to Upload. The
 * outcome is registered as success or failure, and every lock is released in finally.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Common.Logging;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore
{
    internal class Task : NoReportTask<Arguments>
    {
        #region Overriden methods

        protected override void TaskAction(Arguments arguments, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            ICollection<string> updatedAssetIds = null;
            ContainerTaskManager.Context taskContext;

            if (!arguments.LocalSessionsProvider.TryGet(out IContainerSessionsExtended localSessions, out Exception ex))
            {
                throw new OperationCanceledException(S._ ("Work is becoming a Local sessions provider is not instantiated"), ex);
            }

            IDictionary<SnapshotKey, ISnapshotHolder> _addedSnapshots = null;

            try
            {
                IDictionary<SnapshotKey, ISnapshotHolder> zeroSessionSnapshots = localSessions.ZeroSession.Items;

                //1.Получаем список снимков для передачи в сервис и лочим 
                IDictionary<SnapshotKey, ISnapshotHolder> addedSnapshots =
                    SessionHelper.GetLastSnapshotsHolders(zeroSessionSnapshots,
                        arguments.ZeroSessionSnapshotsSynchronizer.TryLockSnapshotForUploadingToAuditCore);


                // Copied to the outer variable so that the finally block can unlock these keys. If
                // collecting them throws, the variable stays null and no unlocks run.
                _addedSnapshots = addedSnapshots;

                // Computed from the full zero-session dictionary, not only from the locked latest
                // snapshots.
                updatedAssetIds = SessionHelper.GetItems(zeroSessionSnapshots);

                arguments.RaServiceProxyController.Upload(arguments.ContainerId, addedSnapshots, updatedAssetIds);

                taskContext = ContainerTaskManager.Context.UploadMetricsToAuditCore;
                statusRegistrator.AddContainerSucceeded(taskContext.ToString(), arguments.ContainerId);
            }
            catch (Exception e)
            {
                // Every exception, including an OperationCanceledException thrown by the upload,
                // is recorded as a failure and is not rethrown.
                taskContext = ContainerTaskManager.Context.UploadMetricsToAuditCore;
                statusRegistrator.AddContainerFailed(taskContext.ToString(), arguments.ContainerId, e);
            }
            finally
            {
                //7.Снимаем синхро
                if (_addedSnapshots != null)
                    foreach (SnapshotKey key in _addedSnapshots.Keys)
                        arguments.ZeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterUploadingToAuditCore(key);
            }
        }
        #endregion
    }
}
