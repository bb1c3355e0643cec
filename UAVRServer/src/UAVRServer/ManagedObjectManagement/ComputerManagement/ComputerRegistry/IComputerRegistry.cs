/*
 * Registry of computers held by named owners. Callers acquire a computer for an owner with
 * settings, update or release that ownership, and query by owner, predicate, unique id or name.
 * GetFiltered returns an array of SharedComputer. Load and Save persist the registry, and
 * InstallationManagementTask calls ClearOrfan just before Save.
 */
using System;
using System.Collections.Generic;
using UavrServer.ManagedObjectManagement.ComputerManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry
{
    public interface IComputerRegistry
    {
        IComputer AccuireComputer(ComputerIdentity computerIdentity, string ownerName, ComputerSettings settings);
        void UpdateComputerSettings(ComputerIdentity computerIdentity, string ownerName, ComputerSettings settings);
        void ReleaseComputer(IComputer computer, string ownerName);
        IEnumerable<IComputer> GetComputersForOwner(string ownerName);
        void Load();
        void Save();
        SharedComputer[] GetFiltered(Func<IComputer, bool> predicat);
        void ClearOrfan();
        IComputer GetComputerByUniqId(string uniqId);
        IComputer GetComputerByName(string name);
    }
}
