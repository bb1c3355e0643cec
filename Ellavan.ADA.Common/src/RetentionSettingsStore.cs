/*
 * Reads and writes retention settings in a fixed-name file under the given settings folder. When
 * nothing can be loaded, it creates settings with a StaRetentionPeriod of 30 and saves them.
 */
using Ellavan.Auditing.Services;
using Ellavan.ADA.Common.Services;
using Ellavan.ADA.Common.Settings;
using System.IO;

internal sealed class RetentionSettingsStore
{
    public static readonly string RetentionFileName = ResourceStrings.GetString(-1403149763);
    public static readonly int DefaultStaRetentionPeriod = 30;
    private readonly string _retentionSettingsFile;
    /// <summary>
    /// ReadWrite sharing lets other handles read and write the file while this storage has it open.
    /// </summary>
    private readonly SettingsFileStorage<RetentionSettings> _retentionSettingsStorage = new SettingsFileStorage<RetentionSettings>(FileShare.ReadWrite);
    public RetentionSettingsStore(string settingsDataPath)
    {
        _retentionSettingsFile = Path.Combine(settingsDataPath, RetentionFileName);
    }

    public RetentionSettings Load()
    {
        RetentionSettings settings;
        // Whenever TryLoad returns false, the defaults are saved back to the same path, replacing
        // anything the file held.
        if (!_retentionSettingsStorage.TryLoad(_retentionSettingsFile, out settings))
        {
            settings = new RetentionSettings()
            {
                StaRetentionPeriod = DefaultStaRetentionPeriod
            };
            Save(settings);
        }
        return settings;
    }
    public void Save(RetentionSettings retentionSettings)
    {
        _retentionSettingsStorage.Save(_retentionSettingsFile, retentionSettings);
    }
}
