/*
 * Bundles what the historical-session task needs for one container: the storage that remembers
 * when the last historical session was made, providers for the container configuration and the
 * local sessions, and the synchronizer that guards zero-session snapshots. The task reads each
 * provider through TryGet and stops with an OperationCanceledException if either yields nothing.
 */
using System;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession
{
    internal class Arguments : ContainerTaskArguments
    {
        #region Properties

        /// <summary>
        /// Read and written by the task to decide whether the creation period has passed, and
        /// updated after a successful copy.
        /// </summary>
        public CollectionDataStorage CollectionDataStorage => this._collectionDataStorage;
        public IProvider<ContainerConfiguration> ContainerConfigurationProvider => this._containerConfigurationProvider;
        public IProvider<IContainerSessionsExtended> LocalSessionsProvider => this._localSessionsProvider;
        /// <summary>
        /// The task locks each snapshot it copies through this object and unlocks it again whether
        /// or not the copy succeeds.
        /// </summary>
        public ZeroSessionSnapshotsSynchronizer ZeroSessionSynchronizer => this._zeroSessionSynchronizer;

        #endregion

        #region Constructor

        public Arguments(
            Guid containerId,
            CollectionDataStorage collectionDataStorage,
            IProvider<ContainerConfiguration> containerConfigurationProvider,
            IProvider<IContainerSessionsExtended> localSessionsProvider,
            ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer
        )
            : base(containerId)
        {
            this._collectionDataStorage = collectionDataStorage;
            this._containerConfigurationProvider = containerConfigurationProvider;
            this._localSessionsProvider = localSessionsProvider;
            this._zeroSessionSynchronizer = zeroSessionSynchronizer;
        }

        #endregion

        #region Fields

        private readonly CollectionDataStorage _collectionDataStorage;
        private readonly IProvider<ContainerConfiguration> _containerConfigurationProvider;
        private readonly IProvider<IContainerSessionsExtended> _localSessionsProvider;
        private readonly ZeroSessionSnapshotsSynchronizer _zeroSessionSynchronizer;

        #endregion
    }
}
