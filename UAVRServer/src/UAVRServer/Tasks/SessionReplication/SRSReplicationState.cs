/*
 * Serializable pair of nullable session timestamps, each null until assigned.
 */
using System;

namespace UAVRServer.Tasks.SessionReplication
{
    [Serializable]
    public class SRSReplicationState
    {
        public DateTime? lastLoadedSessionTime;
        public DateTime? lastLoadedSessionStartTime;
    }
}
