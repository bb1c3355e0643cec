/*
 * Sets up the core service with its command factory and a configuration path next to the
 * application base.
 */
using System;
using System.IO;
using Ellavan.CoreTransport.Services;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
	public class AzureStateInTimeService : CoreServiceBase
	{
		// The name 105's AzureStateInTimeServiceClient opens on the broker.
		public AzureStateInTimeService()
			: base("Service.AzureStateInTime", new StateInTimeCommandFactory(), GetServiceConfigurationPath())
		{
		}

		public static string GetServiceConfigurationPath()
		{
			string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
			if (baseDirectory == null)
			{
				// When the base directory is empty, Path.Combine returns just the file name, which
				// is then resolved against the current directory.
				baseDirectory = string.Empty;
			}
			return Path.Combine(baseDirectory, AttributeNames.Lookup2(470877537));
		}
	}
}
