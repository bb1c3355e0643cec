/*
 * Holds a session's start and end times and its monitoring plan name. Both time setters drop
 * fractions of a second and relabel the kind as UTC.
 */
using System;

namespace Ellavan.ADA.Common {
	public class SessionMetadata {
		private DateTime sessionStart;
		public DateTime SessionStart {
			get { return this.sessionStart; }
			// The clock value is not converted: a local 10:15:30.750 is stored as 10:15:30 marked
			// Utc.
			set { this.sessionStart = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, DateTimeKind.Utc); }
		}

		private DateTime sessionEnd;
		public DateTime SessionEnd {
			get { return this.sessionEnd; }
			set { this.sessionEnd = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, DateTimeKind.Utc); }
		}

		private string monitoringPlan;
		public string MonitoringPlan {
			get { return this.monitoringPlan; }
			set { this.monitoringPlan = value; }
		}
	}
}
