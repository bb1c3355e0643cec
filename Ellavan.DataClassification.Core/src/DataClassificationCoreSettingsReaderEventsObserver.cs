/*
 * Checks whether the core settings read from disk differ from the ones currently held and, if so,
 * applies them and restarts event observation. TryReadNewSettings reads the core part from
 * ProductDataPathAccessor.ProductProgramDataPath and compares it with
 * ConfigurationEqualityComparer. When they differ, it hands a combined configuration to
 * OnSettingsChanged. The held DataDiscoveryConfiguration is never reassigned; new values reach it
 * through ConfigurationCopy.
 */
using System;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Interfaces;
using Ellavan.CommonAPI.Common;

namespace Ellavan.DataClassification.Core
{
	internal class DataClassificationCoreSettingsReaderEventsObserver : IDisposable
	{
		private readonly DataDiscoveryConfiguration _configuration;
		private readonly IDataClassificationEventsObserver _eventsObserver;
		private readonly IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> _settingsReader;
		private readonly ILogWriter _logWriter;
		private readonly ConfigurationEqualityComparer _comparer = new ConfigurationEqualityComparer();
		private readonly ConfigurationCopy _copier = new ConfigurationCopy();

		public DataClassificationCoreSettingsReaderEventsObserver(DataDiscoveryConfiguration configuration, IDataClassificationEventsObserver eventsObserver, IWorkerController workerController, IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> settingsReader, ILogWriter logger)
		{
			_configuration = configuration;
			_eventsObserver = eventsObserver;
			_settingsReader = settingsReader;
			_logWriter = logger;
		}

		private DataDiscoveryConfiguration Configuration
		{
			get { return _configuration; }
		}

		private IDataClassificationEventsObserver EventsObserver
		{
			get { return _eventsObserver; }
		}

		private IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> SettingsReader
		{
			get { return _settingsReader; }
		}

		private ILogWriter LogWriter
		{
			get { return _logWriter; }
		}

		/// <summary>
		/// Returns false and changes nothing when the comparer finds the newly read core
		/// configuration equal to the held one. Otherwise the new configuration reuses the held
		/// UserConfiguration reference, so only the core part differs, and true is returned after
		/// the restart.
		/// </summary>
		public bool TryReadNewSettings()
		{
			var _coreConfig = SettingsReader.Read(ProductDataPathAccessor.ProductProgramDataPath);

			if (_comparer.Equals(Configuration.CoreConfiguration, _coreConfig))
				return false;

			DataDiscoveryConfiguration newConfig = new DataDiscoveryConfiguration();

			newConfig.CoreConfiguration = _coreConfig;
			newConfig.UserConfiguration = Configuration.UserConfiguration;

			OnSettingsChanged(newConfig);

			return true;
		}

		public void Dispose()
		{
		}

		private void OnSettingsChanged(DataDiscoveryConfiguration configuration)
		{
			LogWriter.TraceInformation("The settings to the Ellavan Data Classification Service have been updated.");

			// The copy runs before Restart, so the observer is restarted only after the held
			// configuration has been given the new values.
			_copier.Copy(configuration, Configuration);

			EventsObserver.Restart();
		}
	}
}
