/*
 * Serializable record of when session retention and video retention last ran.
 */
using System;

namespace UAVR.Tasks.SessionRetention
{
    [Serializable]
    public class RetentionState
    {
        public DateTime LastSessionRetentionDate;
        public DateTime LastVideoRetentionDate;

        /// <summary>No retention has run yet (ManagedObject starts so).</summary>
        public RetentionState()
        {
        }

        /// <summary>
        /// Stores the two dates as given, with no checks; the default constructor leaves both at
        /// DateTime.MinValue.
        /// </summary>
        public RetentionState(DateTime lastSessionRetention, DateTime lastVideoRetention)
        {
            LastSessionRetentionDate = lastSessionRetention;
            LastVideoRetentionDate = lastVideoRetention;
        }
    }
}
