/*
 * Contract for a registry computer: a unique id, the current owner with its settings, an
 * installation item and the agent state, plus calls that record connections, configuration updates
 * and session downloads. InstallationManagementTask reads InstallInfo, State and IsFailed to
 * choose its work. NextInstallationManagementTask, IsFailed and ComputerSource are writable.
 * CommitHandler is a parameterless delegate declared alongside.
 */
using System;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.Ownership;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Installation;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces
{
    public delegate void CommitHandler();
    public interface IComputer
    {
        string ComputerUniqId {get;}
        Owner<ComputerSettings> CurrentOwner { get; }
        bool IsCurrentOwner(string ownerName);
        void Commit();
        IInstallableItem InstallInfo { get; }
        AgentState State { get; }
        void RegisterConnection();
        void RegisterConfigurationUpdate();
        void RegisterSessionDownload();

        DateTime NextInstallationManagementTask { get; set; }
        bool IsFailed { get; set; }
        bool IsAboutToUninstall();
        string ComputerSource { get; set; }
    }
}
