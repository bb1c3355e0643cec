/*
 * Keeps a heartbeat in the config server. The constructor fetches one node by path, and each
 * SignalAlive call stamps that node with the current UTC time and stores it back as a tree update.
 * The same node object is reused on every timer tick.
 */
using EllaVan.CommonHelper;
using System;

 namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services
 {
	internal sealed class LicenseUsageStatisticsStatus
	{
		private readonly Ellavan.AuditCore.IConfigServer configServer;

		private readonly Ellavan.AuditCore.IACNode licenseUsageStatusNode;

		public LicenseUsageStatisticsStatus(Ellavan.AuditCore.IConfigServer configServer)
		{
			this.configServer = configServer;
			// The node is fetched only once, so a failure here throws from the constructor before
			// the timer is created.
			this.licenseUsageStatusNode = configServer.RetrieveByPath(ResourceStringDecoder.LookupString(1677147492));
		}

		public void SignalAlive(object state)
		{
			this.SetCurrentTime(DateTime.Now);
			this.Store();
		}

		private void SetCurrentTime(DateTime currentTime)
		{
			// DateTime.Now is converted to UTC first, so the stamp does not depend on the
			// machine's time zone.
			this.licenseUsageStatusNode.SetAttribute(ResourceStringDecoder.LookupString(1677147579), IsoDateTimeParser.ToString(currentTime.ToUniversalTime()));
		}

		private void Store()
		{
			this.configServer.Store(this.licenseUsageStatusNode, Ellavan.AuditCore.EnumStoreMode.Update_tree);
		}
	}
}
