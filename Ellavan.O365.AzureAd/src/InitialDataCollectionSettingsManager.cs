/*
 * Loads and saves InitialDataCollectionSettings in "BaseLineDataCollection.settings" inside the
 * given directory, through a SettingsFileBackupStorage. Settings stays null until Load is called.
 * Load replaces it either with the stored object or, on failure, with a new default one. Save
 * writes whatever Settings holds at that moment, so calling it before Load passes null to the
 * storage.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.Security;

namespace Ellavan.O365.AzureAd
{
	public class InitialDataCollectionSettingsManager
	{
		private readonly string _settingsPath;
		private readonly ISettingsStorage<InitialDataCollectionSettings> _settingsStorage =
			new SettingsFileBackupStorage<InitialDataCollectionSettings>();

		private InitialDataCollectionSettings _settings;

		public InitialDataCollectionSettingsManager(string directory)
		{
			_settingsPath = Path.Combine(directory, "BaseLineDataCollection.settings");
		}

		public InitialDataCollectionSettings Settings => _settings;

		private void UpdateSettings(InitialDataCollectionSettings settings)
		{
			_settings = settings;
		}

		public void Load()
		{
			InitialDataCollectionSettings sett = null;
			if (!_settingsStorage.TryLoad(_settingsPath, out sett))
			{
				// This failure path does not write the file. The default settings exist only in
				// memory until Save is called.
				Trace.TraceError($"Failed to load settings file [{_settingsPath}]. Re-creating the settings file with empty data.");

				UpdateSettings(new InitialDataCollectionSettings());
				Trace.TraceError($"Re-created the settings with empty data  : [{this.Settings}].");
				return;
			}

			UpdateSettings(sett);
		}

		public void Save()
		{
			_settingsStorage.Save(_settingsPath, this.Settings);
		}
	}
}
