/*
 * Wraps a ConfAicManager created for one organization. Deadlock priority, access merging, host
 * enumeration and host deletion are forwarded to it unchanged. The adapter owns the manager, and
 * disposing the adapter disposes it.
 */
using Ellavan.Common.SitLib.Upload.DataBase.Aic;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Upload;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Database
{
    internal class ConfAicManagerAdapter : IDisposable
    {
        private ConfAicManager _manager;

        public ConfAicManagerAdapter(string organization, Action<Action> runSyncAction, int commandTimeout, int maxDeadlockRetries, ITraceLogger traceLogger)
        {
            // The trace logger is converted by AdapterFactory before it is passed on. The command
            // timeout and deadlock retry limit go to the manager as given.
            _manager = new ConfAicManager(organization, runSyncAction, commandTimeout, maxDeadlockRetries, AdapterFactory.Create(traceLogger));
        }

        public int DeadlockPriority
        {
            get { return _manager.DeadlockPriority; }
            set { _manager.DeadlockPriority = value; }
        }

        public void MergeAccess(string resourceUrlSegment, string principalId, DateTime timestamp, IEnumerable<AicResourceAccess> resourceAccess)
        {
            _manager.MergeAccess(resourceUrlSegment, principalId, timestamp, resourceAccess);
        }

        public IEnumerable<ScanInfo> EnumerateHosts()
        {
            // The manager's sequence is returned directly, not copied.
            return _manager.EnumerateHosts();
        }

        public void DeleteHost(string itemId, string instanceId)
        {
            _manager.DeleteHost(itemId, instanceId);
        }

        public void Dispose()
        {
            // The null-conditional call makes Dispose do nothing if the manager field is null.
            _manager?.Dispose();
        }
    }
}
