/*
 * Loads and saves a whole list of T in one call each.
 */
using System.Collections.Generic;

namespace UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry
{
    public interface IPersistenceProvider<T>
    {
        List<T> Load();
        void Save(List<T> data);
    }
}
