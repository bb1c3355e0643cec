/*
 * Specialises the base subscription for the update-state-in-time command node. A triggered path
 * counts only when it matches, ignoring case, the command node path built from this instance's SIT
 * node path, and when that node can be read back from the config server. Listeners then get
 * CommandRaisedEvent with the SIT node path as the argument.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAudit.StateInTime.UpdateNotifications
{
    internal class UpdateStateInTimeCommandSubscription : ConfigServerSubscriptionCore
    {
        private readonly IConfigServer _configServer;
        private readonly string _sitNodePath;

        /// <summary>
        /// The base subscription watches the fixed command node name with its children, while
        /// sitNodePath only decides which triggered paths count.
        /// </summary>
        public UpdateStateInTimeCommandSubscription(IConfigServer configServer, string sitNodePath, ITraceLogger traceLogger)
            : base(StateInTimeConfigStorePaths.UpdateSITCommandNodeName, traceLogger)
        {
            _configServer = configServer;
            _sitNodePath = sitNodePath;
        }

        private event Action<string> CommandRaised;

        public event Action<string> CommandRaisedEvent
        {
            add { CommandRaised += value; }
            remove { CommandRaised -= value; }
        }

        protected override void OnTrigger(string path)
        {
            IACNode sitNode;
            // The retrieved node serves only as an existence check; it is not passed on to
            // listeners.
            if (!IsUpdateSitCommandTrigger(path, out sitNode))
                return;

            OnCommandRaised();
        }

        private bool IsUpdateSitCommandTrigger(string path, out IACNode sitNode)
        {
            sitNode = null;
            // A change to any other node under the watched path, including children of the command
            // node, fails this exact match.
            if (SitNodePathAccessor.UpdateSitCommandNodePath(_sitNodePath).Equals(path, StringComparison.OrdinalIgnoreCase) == false)
                return false;

            sitNode = RetrieveAuditedSystemAccess();

            return sitNode != null;
        }

        private IACNode RetrieveAuditedSystemAccess()
        {
            return _configServer.RetrieveByPath(SitNodePathAccessor.UpdateSitCommandNodePath(_sitNodePath));
        }

        private void OnCommandRaised()
        {
            // Reading the delegate into a local first means a handler removed between the null
            // check and the call cannot make the invocation hit null.
            var commandRaised = CommandRaised;
            if (commandRaised == null)
                return;

            commandRaised(_sitNodePath);
        }
    }
}
