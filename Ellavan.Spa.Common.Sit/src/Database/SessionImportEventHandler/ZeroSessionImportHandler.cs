/*
 * Serves as the ISessionImportHandler for zero-session imports but records nothing. Both failure
 * callbacks have empty bodies, so unlike HistoricalSessionImportHandler, no failure passed to it
 * reaches ICommonStatus.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.Common;
using System.Data.SqlTypes;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Spa.Core.Common;

namespace Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler
{
    class ZeroSessionImportHandler : ISessionImportHandler
    {
        private IEnumerable<Spa.Common.Core.Configurations.HostItemKey> _hostItemKeys;
        private ICommonStatus _commonStatus;
        private Guid _containerId;
        public ZeroSessionImportHandler(Guid containerId, ICommonStatus commonStatus, IEnumerable<Spa.Common.Core.Configurations.HostItemKey> hostItemKeys)
        {
            _containerId = Throw.IfNullElseReturn(containerId, "containerId");
            _commonStatus = Throw.IfNullElseReturn(commonStatus, "commonStatus");
            _hostItemKeys = Throw.IfNullElseReturn(hostItemKeys, "hostItemKeys");
        }

        /// <summary>
        /// The exception is neither recorded nor rethrown.
        /// </summary>
        public void OnCommonOperationFailed(Exception exception)
        {
        }

        /// <summary>
        /// Item failures of every severity, Critical included, are ignored, and no severity value
        /// causes an exception here.
        /// </summary>
        public void OnItemOperationFailed(object sender, string zeroSessionId, SeverityLevel severity, Exception exception)
        {
          
        }
    }
}
