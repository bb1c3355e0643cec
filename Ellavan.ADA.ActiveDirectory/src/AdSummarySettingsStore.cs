using System.IO;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.Auditing.Services;

/// <summary>
/// Provides ability to store and load <see cref="AdSummarySettings"/>.
/// </summary>
internal sealed class AdSummarySettingsStore
{
    /// <summary>
    /// A name of the AD Summary settings file. 
    /// </summary>
    public static readonly string SettingsFileName = "AdSummary.cfg";

    private readonly string path;
    /// <summary>
    /// ReadWrite sharing lets the settings file be read while another handle has it open for
    /// writing.
    /// </summary>
    private readonly SettingsFileStorage<AdSummarySettings> storage = new SettingsFileStorage<AdSummarySettings>(FileShare.ReadWrite);

    /// <summary>
    /// Initializes instance.
    /// </summary>
    /// <param name="settingsFolderPath">A folder where settings file is located.</param>
    public AdSummarySettingsStore(string settingsFolderPath)
    {
        this.path = Path.Combine(settingsFolderPath, SettingsFileName);
    }

    /// <summary>
    /// Loads AD Summary settings.
    /// </summary>
    /// <returns><see cref="AdSummarySettings"/> value.</returns>
    public AdSummarySettings Load()
    {
        // A missing or unreadable file yields default settings instead of an error, so Load never
        // returns null from this branch.
        if (!storage.TryLoad(this.path, out var settings))
        {
            settings = new AdSummarySettings();
        }

        return settings;
    }

    /// <summary>
    /// Methods stores given AD Summary settings.
    /// </summary>
    /// <param name="settings"><see cref="AdSummarySettings"/> instance for storing.</param>
    public void Save(AdSummarySettings settings)
    {
        // Writes to the same path Load reads, so a saved value is what the next Load returns.
        this.storage.Save(this.path, settings);
    }
}
