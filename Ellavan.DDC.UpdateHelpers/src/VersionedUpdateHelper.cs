/*
 * Extends the shared update so that a configuration whose stored version text matches one given
 * version is switched on before the base stamping step runs.
 */
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;

internal class VersionedUpdateHelper : UpdateHelperBase
{
    private readonly string _fileServersVersion;

    public VersionedUpdateHelper(
        DataDiscoveryCoreSettingsFileReader coreSettingsFileReader, 
        DataClassificationCacheVersionReader cacheVersionReader, 
        string fileServersVersion,
        ILogWriter logWriter) : base(coreSettingsFileReader, cacheVersionReader, logWriter)
    {
        _fileServersVersion = fileServersVersion;
    }

    private string FileServersVersion => _fileServersVersion;

    protected override void ApplyConfiguration(DataDiscoveryConfiguration dataDiscoveryConfiguration, DataDiscoveryCoreConfiguration template)
    {
        ClearIfTooOld(dataDiscoveryConfiguration);
        base.ApplyConfiguration(dataDiscoveryConfiguration, template);
    }

    private void ClearIfTooOld(DataDiscoveryConfiguration dataDiscoveryConfiguration)
    {
        if (IsTooOld(dataDiscoveryConfiguration.CoreConfiguration.FileVersionText))
        {
            dataDiscoveryConfiguration.CoreConfiguration.Enabled = true;
        }
    }

    /// <summary>
    /// This is an exact string comparison. With the SharePoint helper's value, a stored text of
    /// "6.0.3.4268" matches, while "6.0.3.4267" does not, so in that case Enabled is left as it
    /// was.
    /// </summary>
    private bool IsTooOld(string fileVersionText)
    {
        return fileVersionText == FileServersVersion;
    }
}
