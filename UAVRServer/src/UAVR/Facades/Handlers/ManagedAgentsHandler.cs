/*
 * Hosts a WCF service over a local named pipe that lets clients read agent status snapshots for a
 * managed object and ask the server to reread its configuration. Register must run before clients
 * can connect, and UnRegister closes the host. The host lives in a static field, so all instances
 * of this class share it. Lookups go through the injected managed object collection, and
 * configuration rereads go through the injected tracker.
 */
namespace UAVR.Facades.Handlers
{
    using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
    using Ellavan.UAVR.ServerLib.Configuration;
    using Ellavan.UAVR.ServerLib.Configuration.Tracker;
    using sessioninterfaces;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using UAVR.Common;
    using UAVR.ServerLib;
    using UavrServer.ManagedObjectManagement;

    /// <summary>
    /// Building a ServiceHost from an existing instance, as Register does, requires single instance
    /// mode; WCF rejects the instance otherwise.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class ManagedAgentsHandler : BaseHandler, IManagedAgents
    {
        private readonly ManagedObjectCollection managedObjectCollection;

        private readonly ILogger logger;

        private readonly ConfigurationTracker<UavrServerConfiguration> configurationTracker;

        private static ServiceHost serviceHost;

        public ManagedAgentsHandler(ILogger logger, ManagedObjectCollection managedObjectCollection,
                                    ConfigurationTracker<UavrServerConfiguration> configurationTracker)
        {
            this.logger = logger;
            this.managedObjectCollection = managedObjectCollection;
            this.configurationTracker = configurationTracker;
        }

        public override void Register()
        {
            // Security mode None applies no transport security to the pipe.
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            // The host is built from this instance, so calls are served by this configured
            // handler object.
            serviceHost = new ServiceHost(this);
            // Clients must use the address in Constants.AgentStatusHost and the IManagedAgents
            // contract to reach this endpoint.
            serviceHost.AddServiceEndpoint(typeof(IManagedAgents), binding, Constants.AgentStatusHost);
            serviceHost.Open();

            TraceService.CommonLogger.Info("Agents status host has been started!");
        }

        /// <summary>
        /// Unlike the base, this does not call RemotingServices.Disconnect; it only closes the WCF
        /// host.
        /// </summary>
        public override void UnRegister()
        {
            // The null check makes a second UnRegister, or one made without Register, do nothing.
            if (serviceHost != null)
            {
                serviceHost.Close();

                serviceHost = null;
            }
        }

        public IEnumerable<AgentStatusDto> GetAgentCollection(string managedObjectName)
        {
            logger.Debug("Getting agents collection for managedObject '{0}'", managedObjectName);

            // NOTE : WCF does not support curly braces in the names and converts to '__' chars.
            ManagedObject managedObject = managedObjectCollection.Find(managedObjectName);

            // An unknown name reaches the caller as an exception, which WCF returns as a fault.
            // The message shows the name decoded by Shared_Methods, while the log keeps the name
            // as received.
            if (managedObject == null)
            {
                logger.Warning("Managed object is not in the managed object collection yet: '{0}'", managedObjectName);
                throw new ArgumentException(string.Format("Unable to retrieve agents for managed object '{0}'. It is not in the managed object collection yet.",
                    Shared_Methods.ConvertEncodedManObjNameToNormal(managedObjectName)));
            }

            ICollection<AgentStatusDto> statuses = managedObject.GetAgentStatusSnapshot();

            logger.Debug("'{0}' agent statuses were retrived successfully for managed object '{1}'",
                statuses.Count, managedObjectName);

            return statuses;
        }

        public void UpdateConfiguration()
        {
            // No result of the reread is passed back to the caller.
            configurationTracker.TryReadConfiguration();
        }
    }
}
