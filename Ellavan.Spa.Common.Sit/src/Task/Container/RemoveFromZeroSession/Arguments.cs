/*
 * Holds what the zero-session removal task needs for one container: the configuration and
 * local-session providers, the snapshot synchronizer, and a flag that chooses which status context
 * the results are reported under.
 */
using System;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession
{
    internal class Arguments : ContainerTaskArguments
    {
        #region Properties

        /// <summary>
        /// When true, success or failure is registered under the CollectTeams context instead of
        /// Collect.
        /// </summary>
        public bool IsForTeams => this._isForTeams;
        /// <summary>
        /// Supplies the item configuration map and the retention period that decide which snapshots
        /// are kept.
        /// </summary>
        public IProvider<ContainerConfiguration> ConfigurationProvider => this._configurationProvider;
        public IProvider<IContainerSessionsExtended> LocalSessionsProvider => this._localSessionsProvider;
        /// <summary>
        /// Each deletion is attempted only after TryLockSnapshotForRemoving succeeds on this
        /// object, and the lock is released afterwards.
        /// </summary>
        public ZeroSessionSnapshotsSynchronizer ZeroSessionSynchronizer => this._zeroSessionSynchronizer;

        #endregion

        #region Constructor

        public Arguments(
            Guid containerId,
            bool isForTeams,
            IProvider<ContainerConfiguration> configurationProvider,
            IProvider<IContainerSessionsExtended> localSessionsProvider,
            ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer
        )
            : base(containerId)
        {
            this._configurationProvider = configurationProvider;
            this._localSessionsProvider = localSessionsProvider;
            this._zeroSessionSynchronizer = zeroSessionSynchronizer;
            this._isForTeams = isForTeams;
        }

        #endregion

        #region Fields

        private readonly bool _isForTeams;
        private readonly IProvider<ContainerConfiguration> _configurationProvider;
        private readonly IProvider<IContainerSessionsExtended> _localSessionsProvider;
        private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSynchronizer;

        #endregion
    }
}
