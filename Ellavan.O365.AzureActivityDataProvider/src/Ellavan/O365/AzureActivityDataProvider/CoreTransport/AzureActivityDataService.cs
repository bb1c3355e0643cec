/*
 * Hosts the Azure activity service on the core transport under the name
 * Service.AzureActivityRecord. It builds handlers through CommandHandlerFactory and reads its
 * settings from the agent settings file in the application base directory.
 */
using System;
using System.IO;
using Ellavan.CoreTransport.Services;

namespace Ellavan.O365.AzureActivityDataProvider.CoreTransport
{
	public class AzureActivityDataService : CoreServiceBase
	{
		// The name 105's AzureActivityDataServiceClient opens on the broker.
		public AzureActivityDataService()
			: base("Service.AzureActivityRecord", new CommandHandlerFactory(), GetServiceConfigurationPath())
		{
		}

		public static string GetServiceConfigurationPath()
		{
			string principalConfigPath = AppDomain.CurrentDomain.BaseDirectory;
			if (principalConfigPath == null)
			{
				// A null base directory falls back to an empty string, so the result is just the
				// settings file name.
				principalConfigPath = string.Empty;
			}

			return Path.Combine(principalConfigPath, GeneralConstants.AgentSettingsFileName);
		}
	}
}
