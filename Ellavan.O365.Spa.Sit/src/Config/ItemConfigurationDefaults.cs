/*
 * Builds one default ItemConfiguration once, in the static constructor, and exposes it through
 * Pattern for the rest of the assembly.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.External;

namespace Ellavan.O365.Spa.Sit.Config
{
	internal static class ItemConfigurationDefaults
	{
		private static readonly ItemConfiguration defaultPattern;

		/// <summary>
		/// Every read returns the single instance built in the static constructor, not a new copy.
		/// </summary>
		public static ItemConfiguration Pattern => defaultPattern;

		static ItemConfigurationDefaults()
		{
			defaultPattern = new ItemConfiguration(
				true, null, null, TimeSpan.Zero,
				new ResolveAdSettings(
					ConfigurationParameterNotSupported.Bool, 10, 200, ConfigurationParameterNotSupported.Int32,
					16 * 60 * 1000, 1 * 60 * 1000, 1 * 60 * 1000),
				new ItemCollectSettings(
					4, true, ConfigurationParameterNotSupported.Bool, 2000,
					(SiteCollectionType)0xFF,
					new ExternalSettings(
						new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new List<ScRequestMode>())),
				null,
				new RequestSettings(30 * 60 * 1000, 0, 21, 4000, 1500, 10, 10, (int)TimeSpan.FromSeconds(30).TotalMilliseconds, 2047),
				new ConnectionSettings("This computer", string.Empty, 2, null, null, string.Empty, string.Empty, string.Empty, string.Empty),
				new CertificateSettings(
					Ellavan.O365.Spa.Core.Configurations.Interfaces.CertificateSettings.DefAppId, Ellavan.O365.Spa.Core.Configurations.Interfaces.CertificateSettings.DefAppName,
					Ellavan.O365.Spa.Core.Configurations.Interfaces.CertificateSettings.DefExpired, Ellavan.O365.Spa.Core.Configurations.Interfaces.CertificateSettings.DefExpiredGap)
			);
		}
	}
}
