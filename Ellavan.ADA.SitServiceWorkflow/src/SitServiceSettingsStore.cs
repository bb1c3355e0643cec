/*
 * Loads and saves the updater settings in a fixed file under the given folder. When loading fails,
 * fresh settings are created, saved and returned.
 */
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.Auditing.Services;

sealed class SitServiceSettingsStore
{
	private readonly string _settingsFileName;
	readonly ISettingsStorage<SitServiceUpdaterSettings> _settingsStorage = new SynchronizedSettingsFileStorage<SitServiceUpdaterSettings>(new SettingsFileStorage<SitServiceUpdaterSettings>(), Constants.DatUpdProgressFile);

	public SitServiceSettingsStore(string filesPath)
	{
		_settingsFileName = System.IO.Path.Combine(filesPath, Constants.SitServiceUpdaterSettingsFileName);
	}

	public SitServiceUpdaterSettings LoadSettings()
	{
		SitServiceUpdaterSettings settings;
		if (!_settingsStorage.TryLoad(_settingsFileName, out settings))
		{
			settings = new SitServiceUpdaterSettings();
			// Saving the new settings at once means the next load reads that file instead of
			// building defaults again.
			SaveSettings(settings);
		}
		return settings;
	}

	public void SaveSettings(SitServiceUpdaterSettings settings)
	{
		_settingsStorage.Save(_settingsFileName, settings);
	}
}
