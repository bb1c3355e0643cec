/*
 * Extends the collector status with the time of the last data collection and makes Clone return a
 * full copy of this derived type.
 */
using System;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class DefaultDataCollectionCollectorStatus : CollectorStatus
    {
        private DateTime _lastDataCollectionTime;

        /// <summary>A new status (172 BackgroundTaskManager sets its fields).</summary>
        public DefaultDataCollectionCollectorStatus()
        {
        }

        /// <summary>
        /// The base copy constructor copies the inherited status; DateTime is a value type, so the
        /// copied time stays independent of the original.
        /// </summary>
        public DefaultDataCollectionCollectorStatus(DefaultDataCollectionCollectorStatus other)
            : base(other)
        {
            LastDataCollectionTime = other.LastDataCollectionTime;
        }

        public DateTime LastDataCollectionTime
        {
            get { return _lastDataCollectionTime; }
            set { _lastDataCollectionTime = value; }
        }

        public override CollectorStatus Clone()
        {
            return new DefaultDataCollectionCollectorStatus(this);
        }
    }
}
