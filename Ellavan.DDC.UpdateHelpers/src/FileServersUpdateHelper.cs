/*
 * Adds only a log line in front of the shared update run, so file-server settings are loaded,
 * given the template's file version and written back with no version-specific reset.
 */
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;

internal sealed class FileServersUpdateHelper : UpdateHelperBase
{
    public FileServersUpdateHelper(
        DataDiscoveryCoreSettingsFileReader coreSettingsFileReader,
        DataClassificationCacheVersionReader cacheVersionReader,
        ILogWriter logWriter) : base(coreSettingsFileReader, cacheVersionReader, logWriter)
    { }

    public override void Update()
    {
        LogWriter.TraceInformation("Fixing corrupted DataClassification Core Configuration.ini for FileServers(if exists)");
        base.Update();
    }
}
