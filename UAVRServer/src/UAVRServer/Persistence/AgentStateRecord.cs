/*
 * Serializable record of an agent's last connection, configuration update and session download
 * times, each nullable.
 */
using System;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UAVRServer.Persistence
{
    [Serializable]
    public class AgentStateRecord
    {
        public DateTime? LastConnectionTime;
        public DateTime? LastConfigurationUpdateTime;
        public DateTime? LastSessionDownloadTime;
    }
}
