/*
 * Creates one HistoricalSessionImportHandler per import operation. The container id and status
 * store are fixed at construction, while the operation time and host item keys come from each
 * Create call.
 */
using Ellavan.Spa.Common.Sit.StatusStorage;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler.Factory
{
    class HistoricalSessionImportHandlerFactory : IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, DateTime, IEnumerable<Spa.Common.Core.Configurations.HostItemKey>>
    {
        private readonly Guid  _containerId;
        private readonly ICommonStatus _commonStatus;

        public HistoricalSessionImportHandlerFactory(Guid containerId, ICommonStatus commonStatus)
        {
            _containerId = Throw.IfNullElseReturn(containerId, "containerId");
            _commonStatus = Throw.IfNullElseReturn(commonStatus, "commonStatus");
        }

        /// <summary>
        /// Every call returns a new handler, so each operation gets its own Failed flag and its own
        /// operation time.
        /// </summary>
        public SessionImportEventHandler.ISessionImportHandler Create(DateTime operationDateTimeUtc, IEnumerable<Spa.Common.Core.Configurations.HostItemKey> hostItemKeys)
        {
            return new SessionImportEventHandler.HistoricalSessionImportHandler(_containerId, operationDateTimeUtc, _commonStatus, hostItemKeys);
        }
    }
}
