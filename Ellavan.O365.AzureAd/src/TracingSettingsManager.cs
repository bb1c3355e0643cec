using System;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd
{
	public class TracingSettingsManager
	{
		private readonly string _shortTermArchivePath;

		public TracingSettingsManager(string shortTermArchivePath)
		{
			_shortTermArchivePath = shortTermArchivePath;
		}

		/// <summary>
		/// A settings file in the container folder takes precedence; otherwise the module-wide file
		/// is used, and failing that the built-in defaults.
		/// </summary>
		public TracingSettings LoadByContainer(Guid containerId)
		{
			var pathManager = new RepositoryContainerPathManager(containerId, _shortTermArchivePath);
			if (TracingSettingsXmlFileStorage.TryLoad(pathManager.GetBaseContainerPath(), out var tracingSettings))
				return tracingSettings;

			return GetDefaultTracing();

		}

		/// <summary>
		/// Never returns null: the factory defaults are the last fallback when no module-level
		/// settings file loads.
		/// </summary>
		private TracingSettings GetDefaultTracing()

		{
			var container = new RepositoryAzureAdPathManager(_shortTermArchivePath);
			if (TracingSettingsXmlFileStorage.TryLoad(container.GetModulePath(), out var tracingSettings))
				return tracingSettings;
			tracingSettings = TracingSettingsFactory.CreateDefaultTracingSettings();

			return tracingSettings;
		}
	}
}
