/*
 * Answers per-agent questions (is it enabled, is it outdated, what threshold applies) by looking
 * up the agent's current owner in the most recent server configuration. PerformReconfiguration
 * passes a new configuration to Reconfigure, which swaps it in under syncObject. Lookups take the
 * same lock, so each one sees either the old configuration or the new one. When no configuration
 * has arrived yet, or the owner is empty or not found, the agent counts as disabled and gets the
 * 1-hour threshold.
 */
using System;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using Ellavan.UAVR.ServerLib.Configuration;
using UAVR.Common;
using UAVR.Common.Helpers;
using UAVRServer.ManagedObjectManagement.ManagedObjects.Interfaces;
using UAVRServer.Reconfiguration.Interfaces;

namespace UAVRServer.ManagedObjectManagement
{
    public class AgentStatusByConfigResolver : IConfigurableItem, IAgentStatusByConfigResolver
    {
        /// <summary>
        /// Replaced as a whole by Reconfigure and read only under syncObject; it stays null until
        /// the first reconfiguration, so lookups find no definition before then.
        /// </summary>
        private UavrServerConfiguration config;
        private readonly ILogger logger;
        private readonly object syncObject = new object();

        public AgentStatusByConfigResolver(ILogger logger)
        {
            this.logger = logger;
        }


        public void Reconfigure(UavrServerConfiguration config)
        {
            lock (syncObject)
            {
                this.config = config;
            }
        }

        /// <summary>
        /// Reads the configurationEnabled flag of the owner's definition; with no configuration, an
        /// empty owner or an unknown owner, the result stays false.
        /// </summary>
        public bool IsAgentEnabled(AgentState agentState)
        {
            bool result = false;
            ManagedObjectDefinition md = GetManagedObjectDefinitionByAgentState(agentState);

            if (md != null)
                result = md.ServerConfiguration.configurationEnabled;

            return result;
        }

        public bool IsAgentOutDated(AgentState agentState)
        {
            var threshold = GetAgentOutdatedThreshold(agentState);

            var conectionTime = agentState.LastConnectionTime;

            // An agent that has never connected but has finished installing is judged from its
            // installation completion time instead, so it becomes outdated once the threshold has
            // passed since the install.
            if (conectionTime == null && agentState.InstallationState != null &&
                agentState.InstallationState.Status == UAVR.AgentStatuses.InstallationStatus.Completed)
            {
                conectionTime = agentState.InstallationState.CompleteTime + threshold;
                return conectionTime < DateTime.Now;
            }

            // Otherwise the last connection plus the threshold must lie before local now: with a
            // 2-minute threshold and a last connection at 10:00, the agent is outdated from just
            // after 10:02.
            conectionTime = agentState.LastConnectionTime + threshold;

            return conectionTime < DateTime.Now;
        }

        public TimeSpan GetAgentOutdatedThreshold(AgentState agentState)
        {
            // by default - 1 hour
            var outDatedThreshold = TimeSpan.FromHours(1);

            ManagedObjectDefinition md = GetManagedObjectDefinitionByAgentState(agentState);

            if (md != null)
            {
                //reconnect interval * 2
                outDatedThreshold = TimeSpan.FromMilliseconds(md.ServerConfiguration.sessionReportInterval * 2);
            }

            return outDatedThreshold;
        }

        private ManagedObjectDefinition GetManagedObjectDefinitionByAgentState(AgentState x)
        {
            ManagedObjectDefinition md = null;
            if (!string.IsNullOrEmpty(x.CurrentOwner))
            {
                // Only the Find call runs under the lock; the returned definition is read after
                // the lock is released.
                lock (syncObject)
                {
                    if (config != null)
                    {
                        md = config.Find(x.CurrentOwner);
                    }
                }
            }
            return md;
        }

        public void PerformReconfiguration(UavrServerConfiguration uavrServerConfiguration)
        {
            logger.Debug("IAgentStatusByConfigResolver Reconfiguration");

            // The finished message is logged only when DoSafe returns true; errors are routed to
            // HandleReconfigurationException rather than thrown from here.
            if (SafeMethodHelper.DoSafe(Reconfigure, uavrServerConfiguration, HandleReconfigurationException))
                logger.Info("IAgentStatusByConfigResolver Reconfiguration - finished");
        }

        private void HandleReconfigurationException(Exception exception)
        {
            logger.Error("Error during AgentStatusByConfigResolver cache reconfiguration", exception);
        }
    }
}
