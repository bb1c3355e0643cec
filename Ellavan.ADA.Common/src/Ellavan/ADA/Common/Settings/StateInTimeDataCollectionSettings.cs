/*
 * Carries one timestamp, which stays DateTime.MinValue until it is set.
 */
using System;

namespace Ellavan.ADA.Common.Settings
{
    public class StateInTimeDataCollectionSettings
    {
        private DateTime timestamp;

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }
    }
}
