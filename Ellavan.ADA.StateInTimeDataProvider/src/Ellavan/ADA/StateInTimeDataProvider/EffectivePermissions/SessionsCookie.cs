/*
 * Carries a monitoring plan id, a From-To time range and a batch size. The range defaults to
 * DateTime.MinValue through DateTime.MaxValue, so leaving it unset spans every representable time,
 * while the batch size defaults to 0.
 */
using System;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class SessionsCookie
    {
        private Guid monitoringPlanId;
        private DateTime from = DateTime.MinValue;
        private DateTime to = DateTime.MaxValue;
        private int batchSize;

        public SessionsCookie()
        {
        }

        public Guid MonitoringPlanId
        {
            get { return monitoringPlanId; }
            set { monitoringPlanId = value; }
        }

        public DateTime From
        {
            get { return from; }
            set { from = value; }
        }

        public DateTime To
        {
            get { return to; }
            set { to = value; }
        }

        public int BatchSize
        {
            get { return batchSize; }
            set { batchSize = value; }
        }
    }
}
