/*
 * Holds what the audit-core upload task needs for one container: the proxy controller that
 * performs the upload, the synchronizer used to lock the snapshots being sent, and the provider of
 * the local sessions whose zero session supplies them.
 */
using System;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadMetricsToAuditCore
{
    internal class Arguments : ContainerTaskArguments
    {
        #region Properties

        public RaServiceProxyController RaServiceProxyController => this._raServiceProxyController;
        /// <summary>
        /// Snapshots are locked with TryLockSnapshotForUploadingToAuditCore and released with
        /// UnlockSnapshotAfterUploadingToAuditCore through this object.
        /// </summary>
        public ZeroSessionSnapshotsSynchronizer ZeroSessionSnapshotsSynchronizer => this._zeroSessionSynchronizer;
        /// <summary>
        /// Read with TryGet; if nothing is available, the task stops with an
        /// OperationCanceledException before locking anything.
        /// </summary>
        public IProvider<IContainerSessionsExtended> LocalSessionsProvider => this._localSessionsProvider;

        #endregion

        #region Constructor

        public Arguments(
            Guid containerId,
            RaServiceProxyController raServiceProxyController,
            ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer,
            IProvider<IContainerSessionsExtended> localSessionsProvider
        )
            : base(containerId)
        {
            this._raServiceProxyController = raServiceProxyController;
            this._zeroSessionSynchronizer = zeroSessionSynchronizer;
            this._localSessionsProvider = localSessionsProvider;
        }

        #endregion

        #region Fields

        private readonly RaServiceProxyController _raServiceProxyController;
        private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSynchronizer;
        private readonly IProvider<IContainerSessionsExtended> _localSessionsProvider;

        #endregion
    }
}
