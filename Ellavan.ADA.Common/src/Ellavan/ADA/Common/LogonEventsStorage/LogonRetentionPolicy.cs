/*
 * Runs logon retention in two independent steps: it ages out compressed event files in the
 * repository's logon events directory, then runs the database retention policy. Each step catches
 * and traces its own exceptions, so a file retention failure never stops the database step.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	public class LogonRetentionPolicy : IRetentionPolicy
	{
		#region Constructor
		public LogonRetentionPolicy(Repository.Repository repository)
		{
			this.repository = repository;
		}
		#endregion

		#region Properties
		private Repository.Repository repository;
		#endregion

		#region Public Methods
		public void PerformRetention()
		{
			try
			{
				Trace.TraceInformation("Performing logon events retention with period {0} day(s)", Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonEventsRetentionPeriod);
				var manager = new LogonEventsManager(this.repository.LogonEventsDirectory);
				DateTime from = DateTime.Now;
				// The cutoff is local now minus the configured period, converted to UTC; for a
				// period of 30 days it is 30 days before now, in UTC.
				var to = from.AddDays(-1 * Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonEventsRetentionPeriod).ToUniversalTime();
				manager.PerformRetention(to);
				Trace.TraceInformation("Logon events retention performed");
			}
			catch ( Exception ex )
			{
				Trace.TraceWarning("Error performing logon events retention: {0}", ex);
			}

			PerformDatabaseRetention();
		}
		#endregion

		#region Private Methods
		private void PerformDatabaseRetention()
		{
			try
			{
				Trace.TraceInformation("Performing logon database retention");
				var policy = new LogonDatabaseRetentionPolicy(this.repository);
				policy.PerformRetention();
				Trace.TraceInformation("Logon database retention performed");
			}
			catch ( Exception ex )
			{
				Trace.TraceWarning("Error performing logon database retention: {0}", ex);
			}
		}
		#endregion
	}
}
