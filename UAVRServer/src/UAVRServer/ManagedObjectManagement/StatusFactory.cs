// Missing from the tree: the factory of a managed object's agent list lines, written from its
// callers (ManagedObject, MonitoredComputers).
using System;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVR.AgentStatuses;

namespace UAVRServer.ManagedObjectManagement
{
    /// <summary>Makes the agent list lines of a managed object.</summary>
    public class StatusFactory
    {
        readonly bool configurationEnabled;

        public StatusFactory(bool configurationEnabled)
        {
            this.configurationEnabled = configurationEnabled;
        }

        public AgentStatusDto GetStatus(ComputerState computerState, AgentState agentState) =>
            new AgentStatusDto
            {
                UniqId = computerState.UniqId,
                ComputerName = agentState.ComputerName ?? computerState.InitialName,
                Status = new Status { ComputerState = computerState, AgentState = agentState, IsDisabled = !configurationEnabled },
                IsDuplicated = agentState.ComputerName != null && computerState.InitialName != null &&
                               !string.Equals(agentState.ComputerName, computerState.InitialName, StringComparison.InvariantCultureIgnoreCase)
            };

        public AgentStatusDto GetStatus(ComputerState computerState) =>
            new AgentStatusDto
            {
                UniqId = computerState.UniqId,
                ComputerName = computerState.InitialName,
                Status = new Status { ComputerState = computerState, IsDisabled = !configurationEnabled }
            };

        public AgentStatusDto GetStatus(AgentState agentState) =>
            new AgentStatusDto
            {
                UniqId = agentState.UniqId,
                ComputerName = agentState.ComputerName,
                Status = new Status { AgentState = agentState, IsDisabled = !configurationEnabled }
            };
    }
}
