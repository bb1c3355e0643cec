/*
 * Logs a trace line, then runs the versioned update, which turns Enabled on when the stored file
 * version text equals the fixed version string passed to the base constructor.
 */
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;

internal sealed class SharePointUpdateHelper : VersionedUpdateHelper
{
    public SharePointUpdateHelper(
        DataDiscoveryCoreSettingsFileReader coreSettingsFileReader,
        DataClassificationCacheVersionReader cacheVersionReader,
        ILogWriter logWriter) : base(coreSettingsFileReader, cacheVersionReader, "6.0.3.4268", logWriter)
    { }

    public override void Update()
    {
        LogWriter.TraceInformation("Converting DataClassification Core Configuration.ini to SharePointOnline changes.ini if exists");
        base.Update();
    }
}
