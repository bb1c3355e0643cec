/*
 * Records a status timestamp for a named service in the config server, under the node
 * ServiceStatusNodeFormat builds from that name. The node is found or created on the first call
 * and cached in the instance. Each SetStateOfCurrentTime call then sets the current UTC time on it
 * as an attribute and stores it with MERGE.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services.Time;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    #region IServiceStatusWriter

    public class ServiceStatusManager : ISubsystemCollectionStatusWriter
    {
        #region Data
        private readonly IConfigServer _configServer;
        #endregion

        public ServiceStatusManager(string statusNodeName, IConfigServer configServer)
        {
            _statusNodeName = statusNodeName;
            _configServer = configServer;
        }
        #region ISubsystemCollectionStatusWriter Members

        public void SetStateOfCurrentTime(
            ManagedObjectsDataCollectionState state,
            string description,
            Dictionary<Guid, DataCollectionResult> scopeStatuses)
        {
            IACNode subsystemRootNode = GetServiceStatusRootNode();

            // UTC, formatted by DateTimeFunctions before it is written as the status date-time
            // attribute.
            SetCurrentTime(subsystemRootNode, DateTime.UtcNow);

            // The whole cached node is stored on every call.
            _configServer.Store(subsystemRootNode, EnumStoreMode.MERGE);
        }

        #endregion

        private void SetCurrentTime(IACNode subsystemRootNode, DateTime time)
        {
            string formattedString = DateTimeFunctions.DateTimeToIso8601String(time);
            subsystemRootNode.SetAttribute(DataCollectionStatusNames.SubsystemStatusDateTimeAttribute, formattedString);
        }

        /// <summary>
        /// Filled on first use and never reset, so every later call reuses the same node object.
        /// </summary>
        private IACNode _serviceRootNode;
        private readonly string _statusNodeName;

        private IACNode GetServiceStatusRootNode()
        {
            if (_serviceRootNode == null)
            {
                // First tries the full path; if it is absent, reads \System and looks for the
                // child by name before creating it.
                _serviceRootNode = _configServer.RetrieveByPathIfExists(
                        string.Format(DataCollectionStatusNames.ServiceStatusNodeFormat, _statusNodeName));
                if (_serviceRootNode == null)
                {
                    using (IACNode sysStatusNode = _configServer.RetrieveByPath(DataCollectionStatusNames.ServiceStatusRoot))
                    {
                        IACNode nodeChildren;
                        if (sysStatusNode.ChildrenDict.TryGetValue(_statusNodeName, out nodeChildren))
                            _serviceRootNode = nodeChildren;
                        else
                        {
                            _serviceRootNode = sysStatusNode.AddChild(_statusNodeName);
                            // The parent is stored right after AddChild, so the new child is
                            // written under ServiceStatusRoot before its first timestamp is
                            // merged.
                            _configServer.Store(sysStatusNode, EnumStoreMode.UPDATE);
                        }
                    }
                }
            }
            return _serviceRootNode;
        }
    }

    #endregion
}
