/*
 * Immutable aggregate of what one collected item needs: a farm-wide flag, an item value string, an
 * account, a collection period and the resolve, collect, proxy, request, connection and
 * certificate settings objects. The constructor copies each argument into a readonly field and the
 * properties return those same references. Nested settings are therefore shared with whoever built
 * them, and null arguments are accepted without checks.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	internal class ItemConfiguration
	{
		/// <summary>
		/// Stored independently of itemValue; nothing here ties the farm-wide flag to the item
		/// value or requires either to be set.
		/// </summary>
		private readonly bool allFarm;
		private readonly string itemValue;
		private readonly Account account;
		private readonly TimeSpan collectPeriod;
		private readonly ResolveAdSettings resolveAdSettings;
		private readonly ItemCollectSettings itemCollectSettings;
		private readonly ProxySettings proxySettings;
		private readonly RequestSettings requestSettings;
		private readonly ConnectionSettings connectionSettings;
		private readonly CertificateSettings certificateSettings;

		public ItemConfiguration(
			bool allFarm,
			string itemValue,
			Account account,
			TimeSpan collectPeriod,
			ResolveAdSettings resolveAdSettings,
			ItemCollectSettings itemCollectSettings,
			ProxySettings proxySettings,
			RequestSettings requestSettings,
			ConnectionSettings connectionSettings,
			CertificateSettings certificateSettings)
		{
			this.allFarm = allFarm;
			this.itemValue = itemValue;
			this.account = account;
			// A TimeSpan taken as is, so a zero or negative period is kept unchanged.
			this.collectPeriod = collectPeriod;
			this.resolveAdSettings = resolveAdSettings;
			this.itemCollectSettings = itemCollectSettings;
			this.proxySettings = proxySettings;
			this.requestSettings = requestSettings;
			this.connectionSettings = connectionSettings;
			this.certificateSettings = certificateSettings;
		}

		public bool AllFarm => this.allFarm;

		public string ItemValue => itemValue;

		public Account Account => account;

		public TimeSpan CollectPeriod => collectPeriod;

		public ResolveAdSettings ResolveAdSettings => resolveAdSettings;

		public ItemCollectSettings ItemCollectSettings => itemCollectSettings;

		public ProxySettings ProxySettings => proxySettings;

		public RequestSettings RequestSettings => requestSettings;

		public ConnectionSettings ConnectionSettings => connectionSettings;

		public CertificateSettings CertificateSettings => certificateSettings;
	}
}
