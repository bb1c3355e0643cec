// Part of Ellavan.UAVR.Server.Interfaces, missing from the tree and written from its callers (175
// UAVR server): the state of an agent and of a monitored computer, as the server keeps them and
// hands them to its local clients (IManagedAgents).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using UAVR.AgentStatuses;

namespace Ellavan.UAVR.Server.Interfaces.AgentStatuses
{
    /// <summary>The last agent operation (install, upgrade, uninstall) on a computer and how it stands.</summary>
    [DataContract]
    public class InstallationState
    {
        [DataMember] public InstallationStatus Status { get; set; }
        [DataMember] public InstallationOperationType Type { get; set; }
        [DataMember] public DateTime? StartTime { get; set; }
        [DataMember] public DateTime? CompleteTime { get; set; }
        [DataMember] public string[] Messages { get; set; } = new string[0];

        public override string ToString() => $"{Type} {Status} (started {StartTime}, completed {CompleteTime})";
    }

    /// <summary>The agent of a computer in the server's registry.</summary>
    [DataContract]
    public class AgentState
    {
        [DataMember] public string UniqId { get; set; }
        [DataMember] public string ComputerName { get; set; }
        /// <summary>The managed object that owns the computer now, null when none.</summary>
        [DataMember] public string CurrentOwner { get; set; }
        [DataMember] public DateTime? LastConnectionTime { get; set; }
        [DataMember] public DateTime? LastConfigurationUpdateTime { get; set; }
        [DataMember] public DateTime? LastSessionDownloadTime { get; set; }
        [DataMember] public InstallationState InstallationState { get; set; }

        /// <summary>Whether the agent's uninstallation is under way or waiting.</summary>
        public bool IsAboutToUninstall() =>
            InstallationState != null && InstallationState.Type == InstallationOperationType.Uninstall &&
            InstallationState.Status != InstallationStatus.Completed;

        public override string ToString() =>
            $"{ComputerName} ({UniqId}) owner {CurrentOwner}, connected {LastConnectionTime}, configured {LastConfigurationUpdateTime}, session {LastSessionDownloadTime}, {InstallationState}";
    }

    /// <summary>A computer as its sources discovered it.</summary>
    [DataContract]
    public class ComputerState
    {
        [DataMember] public string UniqId { get; set; }
        [DataMember] public DateTime LastRefreshTime { get; set; }
        [DataMember] public string InitialName { get; set; }
        [DataMember] public string ComputerSourceDescription { get; set; }

        /// <summary>Whether the computer's unique id is known.</summary>
        public bool IsIdentified => !string.IsNullOrEmpty(UniqId);

        public override string ToString() => $"{InitialName} ({UniqId}) from {ComputerSourceDescription} at {LastRefreshTime}";
    }

    /// <summary>One line of a managed object's agent list.</summary>
    [DataContract]
    public class AgentStatusDto
    {
        [DataMember] public string UniqId { get; set; }
        [DataMember] public string ComputerName { get; set; }
        [DataMember] public Status Status { get; set; }
        /// <summary>Two discovered names lead to one agent (one unique id).</summary>
        [DataMember] public bool IsDuplicated { get; set; }
    }

    /// <summary>What local clients ask the UAVR server (over a named pipe, Constants.AgentStatusHost).</summary>
    [ServiceContract]
    public interface IManagedAgents
    {
        [OperationContract]
        IEnumerable<AgentStatusDto> GetAgentCollection(string managedObjectName);

        /// <summary>Makes the server read its configuration again now.</summary>
        [OperationContract]
        void UpdateConfiguration();
    }
}

namespace UAVR.AgentStatuses
{
    using Ellavan.UAVR.Server.Interfaces.AgentStatuses;

    /// <summary>
    /// How an agent operation stands. The names that callers use for the same state share a value:
    /// Undefined (0, nothing begun), InProgress, NotPerformed (done, nothing to perform), Fail.
    /// </summary>
    public enum InstallationStatus
    {
        Undefined = 0,
        InProgress = 1,
        InProcess = InProgress,
        Pending = InProgress,
        InstallationScheduled = InProgress,
        NotPerformed = 2,
        Completed = NotPerformed,
        Finished = NotPerformed,
        Fail = 3,
        Failed = Fail,
        InstallationFailure = Fail
    }

    /// <summary>The agent operations; the names that callers use for the same operation share a value.</summary>
    public enum InstallationOperationType
    {
        Install = 0,
        Installation = Install,
        NewInstallation = Install,
        Upgrade = 1,
        Update = Upgrade,
        Uninstall = 2,
        UnInstall = Uninstall,
        ParametersUpdate = 3
    }

    /// <summary>A monitored computer together with its agent, either of which may be missing.</summary>
    [DataContract]
    public class Status
    {
        [DataMember] public ComputerState ComputerState { get; set; }
        [DataMember] public AgentState AgentState { get; set; }
        /// <summary>Collection is off in the managed object's configuration.</summary>
        [DataMember] public bool IsDisabled { get; set; }

        public bool HasInstallationInfo => AgentState?.InstallationState != null;

        /// <summary>Whether the agent is owned by a managed object other than the one named (so it is a duplicate for that one).</summary>
        public bool IsOwnedBy(string managedObject) =>
            !string.IsNullOrEmpty(AgentState?.CurrentOwner) &&
            !string.Equals(AgentState.CurrentOwner, managedObject, StringComparison.InvariantCultureIgnoreCase);
    }
}
