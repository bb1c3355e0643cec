/*
 * Loads a product's data-classification core configuration, checks its version, moves its file
 * version up to the template's and writes it back to the product data path. Update drives the
 * order: TryLoadConfiguration, then ApplyConfiguration against the reader's template, then
 * WriteSettings, all through the one settings reader held for the object's lifetime. The three
 * steps are virtual, so subclasses can change a step while keeping that order, and the
 * configuration object is changed in place between them.
 */
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.FileServersConfiguration;
using Ellavan.DDC.Update;

internal abstract class UpdateHelperBase : IUpdateHelper
{
    private readonly DataDiscoveryCoreSettingsFileReader _coreSettingsFileReader;
    private readonly DataClassificationCacheVersionReader _cacheVersionReader;

    protected DataDiscoveryCoreSettingsFileReader GetSettingsFileReader() => _coreSettingsFileReader;

    protected DataClassificationCacheVersionReader GetCacheVersionReader() => _cacheVersionReader;

    private ILogWriter _logWriter;
    public ILogWriter LogWriter
    {
        get => _logWriter;
        set => _logWriter = value;
    }

    protected UpdateHelperBase(
        DataDiscoveryCoreSettingsFileReader coreSettingsFileReader,
        DataClassificationCacheVersionReader cacheVersionReader,
        ILogWriter logWriter)
    {
        LogWriter = logWriter;
        _coreSettingsFileReader = coreSettingsFileReader;
        _cacheVersionReader = cacheVersionReader;
    }

    public virtual void Update()
    {
        // Returning early leaves the file on disk untouched, which covers a missing file, an
        // unreadable one, and one that the version validator accepts.
        if (!TryLoadConfiguration(out var configuration))
        {
            LogWriter.TraceInformation("Current DataClassification Core Configuration.ini version cannot be read or does not exist");
            return;
        }

        LogWriter.TraceInformation("Current DataClassification Core Configuration.ini version: " + configuration.CoreConfiguration.FileVersionText +
            string.Format(", {0}: {1}", "Enabled", configuration.CoreConfiguration.Enabled));

        // ApplyConfiguration changes the loaded object in place, so the WriteSettings call below
        // saves those changes rather than a fresh copy.
        ApplyConfiguration(configuration, GetSettingsFileReader().ReadTemplate());

        WriteSettings(GetSettingsFileReader(), configuration);

        LogWriter.TraceInformation("Saved updated version of DataClassification Core Configuration.ini");
    }

    protected virtual void WriteSettings(DataDiscoveryCoreSettingsFileReader coreSettingsFileReader,
        DataDiscoveryConfiguration dataDiscoveryConfiguration)
    {
        LogWriter.TraceInformation("Saving updated version of DataClassification Core Configuration.ini");
        coreSettingsFileReader.Write(
            ProductDataPathAccessor.ProductProgramDataPath,
            dataDiscoveryConfiguration.CoreConfiguration);
    }

    protected virtual bool TryLoadConfiguration(out DataDiscoveryConfiguration dataDiscoveryConfiguration)
    {
        var configurationReader = new DataClassificationSettingsReader(
            GetSettingsFileReader(),
            FileServersSupportedDataSources.Type,
            new FileServersDdcSupportedMonitoringPlanItemTypes(), 
            LogWriter);

        // Assigned before the first early return because an out parameter must be set on every
        // path; the TryRead call below assigns it again.
        dataDiscoveryConfiguration = null;

        if (!GetSettingsFileReader().Exists(ProductDataPathAccessor.ProductProgramDataPath))
        {
            LogWriter.TraceInformation("DataClassification configuration file does not exist at " + ProductDataPathAccessor.ProductProgramDataPath);
            return false;
        }

        if (!configurationReader.TryRead(out dataDiscoveryConfiguration, ProductDataPathAccessor.ProductProgramDataPath))
        {
            LogWriter.TraceInformation("DataClassification configuration file does not exist or invalid at " + ProductDataPathAccessor.ProductProgramDataPath);
            return false;
        }

        LogWriter.TraceInformation("Validating DataClassification configuration.ini version before proceeding with cache");
        var validator = new DataMatcherFactory(LogWriter).CreateVersionValidator(
            dataDiscoveryConfiguration,
            GetSettingsFileReader(),
            _cacheVersionReader, _cacheVersionReader);

        // A true result from the validator makes this method return false, so Update stops without
        // writing; only a false result lets the update go on.
        if (validator.ValidateConfigurationVersion())
            return false;

        return true;
    }

    protected virtual void ApplyConfiguration(DataDiscoveryConfiguration dataDiscoveryConfiguration,
        DataDiscoveryCoreConfiguration template)
    {
        // A configuration without a file version is switched on before stamping, while one that
        // has a version keeps its current Enabled value.
        if (!DataDiscoveryCoreConfiguration.HasFileVersion(dataDiscoveryConfiguration.CoreConfiguration))
        {
            dataDiscoveryConfiguration.CoreConfiguration.Enabled = true;
        }

        // Every configuration that reaches this step leaves it carrying the template's file
        // version, whatever version it had before.
        dataDiscoveryConfiguration.CoreConfiguration.FileVersion = template.FileVersion;
    }
}
