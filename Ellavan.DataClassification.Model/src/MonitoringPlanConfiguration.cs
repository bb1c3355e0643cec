/*
 * Wraps the sequence of monitoring plans. The constructor assigns an empty array, so a new
 * instance enumerates to zero plans instead of throwing on null.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification
{
	public class MonitoringPlanConfiguration
	{
		public IEnumerable<MonitoringPlan> MonitoringPlans
        {
			get
            {
				return _monitoringPlans;
            }
			set
            {
				_monitoringPlans = value;
            }
		}

		public MonitoringPlanConfiguration()
        {
			MonitoringPlans = new MonitoringPlan[0];
		}

		private IEnumerable<MonitoringPlan> _monitoringPlans;
	}
}
