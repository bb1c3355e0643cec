/*
 * Reports the outcome of one historical session import, for one container and one operation time,
 * into ICommonStatus. Overall success is recorded once for the whole set of host item keys. A
 * common failure is recorded at container level unless it is a SitSessionImportFailureException.
 * Item failures are mapped from SeverityLevel to Level, and a Critical one also sets Failed. Each
 * item status is tied to a matching HostItemKey, or to a newly built one if none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Ellavan.Spa.Common.Sit.StatusStorage;
// using Ellavan.Spa.Common.Sit.Common; (no such namespace; declaring it would break the relative `Common.*` using lines of this assembly)
using System.Data.SqlTypes;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Task.Status;
using Ellavan.Common.SitLib.Upload.Importer;

namespace Ellavan.Spa.Common.Sit.Database.SessionImportEventHandler
{
    class HistoricalSessionImportHandler : ISessionImportHandler
    {
        private readonly DateTime _operationDateTimeUtc;
        private readonly Guid _containerId;
        private readonly ICommonStatus _commonStatus;
        private readonly IEnumerable<HostItemKey> _hostItemKeys;
        /// <summary>
        /// Backs Failed and is set true only by a Critical item failure; Warning items leave it
        /// unchanged.
        /// </summary>
        bool _isWarnings;
        public HistoricalSessionImportHandler(Guid containerId, DateTime operationDateTimeUtc, ICommonStatus commonStatus
            , IEnumerable<HostItemKey> hostItemKeys)
        {
            _hostItemKeys = hostItemKeys;
            _containerId = Throw.IfNullElseReturn(containerId, "containner");
            _operationDateTimeUtc = Throw.IfNullElseReturn(operationDateTimeUtc, "operationDateTimeUtc");
            _commonStatus = Throw.IfNullElseReturn(commonStatus, "commonStatus");
            _hostItemKeys = Throw.IfNullElseReturn(hostItemKeys, "hostItemKeys");
            // Starts false; nothing but a Critical item failure sets it later, and nothing clears
            // it afterwards.
            _setFailed(false);
        }

        public bool Failed => _isWarnings;

        private void _setFailed(bool flag)
        {
            _isWarnings = flag;
        }

        public void OnOperationSucceded()
        {
            // Records success for all host item keys together without consulting Failed, so
            // callers decide whether to call this after item failures.
            _commonStatus.AddHistoricalSessionImportSucceeded(_containerId, _hostItemKeys, _operationDateTimeUtc);
        }

        public void OnCommonOperationFailed(Exception exception)
        {
            // Exceptions of this type are dropped here, so they add no container-level failure
            // entry.
            if (exception is SitSessionImportFailureException)
                return;
            _commonStatus.GetContainerStatus(_containerId).AddHistoricalSessionImportContainerFailed(exception, _operationDateTimeUtc);
        }

        public void OnItemOperationFailed(object sender, string zeroSessionId, SeverityLevel severity, Exception exception)
        {
            Level warningLevel;
            // Maps Warning to Level.Warning and Critical to Level.Failed; any other value throws
            // before any status is written.
            switch (severity)
            {
                case SeverityLevel.Warning:
                    warningLevel = Level.Warning;
                    break;
                case SeverityLevel.Critical:
                    _setFailed(true);
                    warningLevel = Level.Failed;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unsupported SeverityLevel: {0}", severity));
            }
            _addItemStatus(zeroSessionId, warningLevel, exception);
        }

        private void _addItemStatus(string currSessionPath, Level severity, Exception warning = null)
        {
            // A key matches only when its ContainerId equals this container's Guid string and its
            // ItemValue equals the path. Otherwise a new key is built, so the status is still
            // recorded: with keys only for "s1", a call for "s2" yields a key holding this
            // container and "s2".
            var itemKey = _hostItemKeys.FirstOrDefault(k => k.ContainerId.Equals(_containerId.ToString()) && k.ItemValue.Equals(currSessionPath))
                ?? new HostItemKey
                {
                    ContainerId = _containerId.ToString()
                    , ItemValue = currSessionPath
                };

            // Only Warning and Failed arrive from OnItemOperationFailed, so the default branch is
            // reached only by other callers.
            switch (severity)
            {
                case Level.Warning:
                    _commonStatus.GetContainerStatus(_containerId).AddHistoricalSessionImportItemWarning(warning, currSessionPath, itemKey, _operationDateTimeUtc);
                    break;
                case Level.Failed:
                    _commonStatus.GetContainerStatus(_containerId).AddHistoricalSessionImportItemFailed(warning, currSessionPath, itemKey, _operationDateTimeUtc);
                    break;
                default:
                    throw new ArgumentException(string.Format("Unsupported severity: {0}", severity));
            }
        }
    }
}
