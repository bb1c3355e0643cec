/*
 * Holds the two session providers that the upload-to-remote-storage task needs for one container:
 * the extended local sessions and the remote sessions.
 */
using System;

using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage
{
    internal class Arguments : ContainerTaskArguments
    {
        #region Properties

        public IProvider<IContainerSessionsExtended> LocalSessionsProvider => this._localSessionsProvider;
        /// <summary>
        /// Typed as the plain IContainerSessions, while the local provider yields
        /// IContainerSessionsExtended, which the other tasks use to reach ZeroSession.
        /// </summary>
        public IProvider<IContainerSessions> RemoteSessionsProvider => this._remoteSessionsProvider;

        #endregion

        #region Constructor

        public Arguments(
            Guid containerId,
            IProvider<IContainerSessionsExtended> localSessionsProvider,
            IProvider<IContainerSessions> remoteSessionsProvider
        )
            : base(containerId)
        {
            this._localSessionsProvider = localSessionsProvider;
            this._remoteSessionsProvider = remoteSessionsProvider;
        }

        #endregion

        #region Field

        private readonly IProvider<IContainerSessionsExtended> _localSessionsProvider;
        private readonly IProvider<IContainerSessions> _remoteSessionsProvider;

        #endregion
    }
}
