/*
 * Reads and writes DraSettings as SitSetting.xml under a given base folder through a settings-file
 * storage, and falls back to defaults when loading fails.
 */
using System.IO;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.Auditing.Services;

internal sealed class DraSettingsStore
{
  private readonly string _draSettingsFilePath;
  private readonly ISettingsStorage<DraSettings> _optionsReader = new SettingsFileStorage<DraSettings>();

  public DraSettingsStore(string basePath)
  {
    _draSettingsFilePath = Path.Combine(basePath, @"SitSetting.xml");
  }

  public DraSettings LoadSettings()
  {
    DraSettings settings;
    // When TryLoad fails, a fresh default instance is returned and also saved, so the file exists
    // for later loads.
    if (!_optionsReader.TryLoad(_draSettingsFilePath, out settings))
    {
      settings = new DraSettings();
      SaveSettings(settings);
    }

    return settings;
  }

  public void SaveSettings(DraSettings settings)
  {
    _optionsReader.Save(_draSettingsFilePath, settings);
  }
}
