/*
 * Creates one ZeroSessionImportHandler per call, binding the container id and status store given
 * at construction to the host item keys passed to Create.
 */
using Ellavan.Spa.Common.Sit.StatusStorage;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler.Factory
{
    class ZeroSessionImportHandlerFactory : IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, IEnumerable<Core.Configurations.HostItemKey>>
    {
        private Guid _containerId;
        private ICommonStatus _commonStatus;

        public ZeroSessionImportHandlerFactory(Guid containerId, ICommonStatus commonStatus)
        {
            _containerId = Throw.IfNullElseReturn(containerId, "containerId");
            _commonStatus = Throw.IfNullElseReturn(commonStatus, "commonStatus");
        }

        /// <summary>
        /// Unlike the historical factory, no operation time is passed, and each call yields a fresh
        /// handler.
        /// </summary>
        public SessionImportEventHandler.ISessionImportHandler Create(IEnumerable<Core.Configurations.HostItemKey> hostItemKeys)
        {
            return new ZeroSessionImportHandler(_containerId, _commonStatus, hostItemKeys);
        }
    }
}
