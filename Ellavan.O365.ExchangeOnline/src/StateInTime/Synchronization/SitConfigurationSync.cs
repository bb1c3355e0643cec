/*
 * Runs one state-in-time sync for a single container: it takes a single-instance handle, reads the
 * stored state from the configuration server, refreshes it from the container's snapshot data and
 * writes it back. The read, in-place update and write act on one state object in that order, so
 * the write carries the changes made by the syncher.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
	public class SitConfigurationSync
	{
		public static SingleInstance CreateSitSyncHandle(Guid auditedSystemId)
		{
			return new SingleInstance(string.Format(RestStore3.RestStore4.AuditService.t2, RestStore3.RestStore4.AuditService.a7, auditedSystemId));
		}

		public static void Synchronize(CommonContainerConfiguration configuration, Guid auditedSystemId, Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> dbSnapshotReaderCreator = null)
		{
			// The handle name is built from the audited system id, so syncs of different systems
			// use different handles.
			using (var singleInstance = CreateSitSyncHandle(auditedSystemId))
			{
				singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
				Synchronize(configuration, dbSnapshotReaderCreator);
			}
		}

		public static void Synchronize(CommonContainerConfiguration configuration, Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> dbSnapshotReaderCreator)
		{
			// Containers without scope settings return before the store is read, so nothing is
			// written for them.
			if (configuration.ScopeCommonSettings == null)
				return;
			var configurator = new StateInTimeConfigurator(configuration.AuditSystemSettings.Id.ToString(), ConfigServerFactory.GetInstance());
			var state = configurator.ReadState();
			var syncher = new SnapshotConfigurationSync(state, dbSnapshotReaderCreator);
			syncher.Synchronyze(configuration);
			configurator.UpdateState(state);
		}
	}
}
