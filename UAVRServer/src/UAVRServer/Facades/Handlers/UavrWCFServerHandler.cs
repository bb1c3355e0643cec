// Missing from the tree: written from its caller (MainService) and from what it hands on
// (ManagedObject.AgentRequestProcessor, AgentRequestProcessor.AcceptAgent).
using System;
using System.Configuration;
using System.Threading;
using UAVR.Common;
using UAVR.Facades.Handlers;
using UavrServer.ManagedObjectManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UAVRServer.Facades.Handlers
{
    /// <summary>
    /// Connects to the agents: every interval (app setting AgentConnectInterval, default 30 s) each
    /// computer of the registry that has an owner is called at its agent's endpoint (ServerWcfClient).
    /// An agent that answers is registered as connected and handed to its owner's agent request
    /// processor, which downloads its sessions and brings its configuration up to date.
    /// </summary>
    internal class UavrWCFServerHandler : BaseHandler
    {
        private readonly ILogger logger;
        private readonly IComputerRegistry computerRegistry;
        private readonly ManagedObjectCollection managedObjectCollection;
        private readonly object syncRoot = new object();
        private Timer timer;

        public UavrWCFServerHandler(ILogger logger, IComputerRegistry computerRegistry, ManagedObjectCollection managedObjectCollection)
        {
            this.logger = logger;
            this.computerRegistry = computerRegistry;
            this.managedObjectCollection = managedObjectCollection;
        }

        private static TimeSpan Interval =>
            TimeSpan.TryParse(ConfigurationManager.AppSettings["AgentConnectInterval"], out var interval) ? interval : TimeSpan.FromSeconds(30);

        public override void Register()
        {
            timer = new Timer(_ => ConnectAgents(), null, Interval, Interval);
            logger.Info("Agents are called every {0}", Interval);
        }

        public override void UnRegister()
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>One round; a round still running makes the next one skip.</summary>
        internal void ConnectAgents()
        {
            if (!Monitor.TryEnter(syncRoot))
                return;
            try
            {
                foreach (var computer in computerRegistry.GetFiltered(x => x.CurrentOwner != null && !x.IsAboutToUninstall()))
                    ConnectAgent(computer);
            }
            catch (Exception e)
            {
                logger.Error("Unable to call the agents", e);
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        private void ConnectAgent(IComputer computer)
        {
            var owner = computer.CurrentOwner;
            var processor = managedObjectCollection.Find(owner.OwnerName)?.AgentRequestProcessor;
            if (processor == null)
            {
                logger.Debug("Computer {0}: its managed object {1} is not configured yet", computer.ComputerUniqId, owner.OwnerName);
                return;
            }

            var computerName = owner.Data?.ComputerName ?? computer.State.ComputerName;
            using (var client = new ServerWcfClient(computerName))
            {
                Version version;
                try
                {
                    version = client.Version;
                }
                catch (Exception e)
                {
                    logger.Debug("Agent on {0} ({1}) does not answer: {2}", computerName, client.Address, e.Message);
                    return;
                }

                logger.Info("Agent {0} on {1} ({2}) answered", version, computerName, client.Address);
                computer.RegisterConnection();
                processor.AcceptAgent(client, computer);
            }
            computer.Commit();
        }
    }
}
