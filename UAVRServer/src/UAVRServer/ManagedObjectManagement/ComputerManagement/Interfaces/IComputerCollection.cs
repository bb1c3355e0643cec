/*
 * Disposable collection with a string-keyed snapshot of agent states, forced removal by unique id,
 * and replacement or retrieval of the monitored ComputerDefinition list.
 */
using System;
using System.Collections.Generic;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces
{
    public interface IComputerCollection : IDisposable
    {
        IDictionary<string, AgentState> AgentStatesSnapshot { get; }
        void ForceRemove(string uniqId);
        void ChangeMonitoredComputers(ComputerDefinition[] newComputers);
        ComputerDefinition[] GetCurrentComputerList();
    }
}
