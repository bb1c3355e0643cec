/*
 * Serializable owner record holding a name, a secured account, a computer name and the source type
 * of the computer collection.
 */
using System;
using Ellavan.UAVR.ConfigServer;

namespace UAVRServer.Persistence
{
    [Serializable]
    public class OwnerRecord
    {
        public string Name;
        public SecuredAccount Account;
        public string ComputerName;
        public ComputerCollectionManagement.Interfaces.ComputerSourceType SourceType;
    }
}
