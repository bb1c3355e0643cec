/*
 * Creates a ManagedObject by name, given an action that saves its state.
 */
using System;

namespace UavrServer.ManagedObjectManagement
{
    public interface IManagedObjectFactory
    {
        ManagedObject CreateManagedObject(string moName, Action saveStateAction);
    }
}
