/*
 * Loads and saves the snapshot updating settings in one file under the given folder. Unlike the
 * updater settings store, a failed load is reported to the caller through the return value and no
 * default settings are created.
 */
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.Auditing.Services;

sealed class SnapshotSettingsStore
{
	private readonly string _filesPath;
	private readonly string _settingsFileName;
	readonly ISettingsStorage<SnapshotUpdatingSettings> _snapshotUpdatingSettingsStorage = new SettingsFileBackupStorage<SnapshotUpdatingSettings>();

	public SnapshotSettingsStore(string filesPath)
	{
		_filesPath = filesPath;
		_settingsFileName = System.IO.Path.Combine(filesPath, Constants.SnapshotUpdatingSettingsFileName);
	}

	public bool TryLoadSettings(out SnapshotUpdatingSettings settings)
	{
		return _snapshotUpdatingSettingsStorage.TryLoad(_settingsFileName, out settings);
	}

	public void SaveSettings(SnapshotUpdatingSettings settings)
	{
		_snapshotUpdatingSettingsStorage.Save(_settingsFileName, settings);
	}
}
