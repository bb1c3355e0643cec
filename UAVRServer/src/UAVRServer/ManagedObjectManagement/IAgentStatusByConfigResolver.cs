/*
 * Judges agent state against configuration; InstallationManagementTask deploys only where the
 * outdated and enabled checks both hold.
 */
using System;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;

namespace UAVRServer.ManagedObjectManagement
{
    public interface IAgentStatusByConfigResolver
    {
        bool IsAgentOutDated(AgentState agentState);
        bool IsAgentEnabled(AgentState agentState);
        TimeSpan GetAgentOutdatedThreshold(AgentState agentState);
    }
}
