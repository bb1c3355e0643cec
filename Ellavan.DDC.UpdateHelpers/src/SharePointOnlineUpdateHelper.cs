// Missing from the tree; written from its caller (UpdateHelperFactory), beside its SharePoint and
// file servers siblings.
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;

/// <summary>
/// Uses the base rules only: it re-enables only settings with no file version.
/// </summary>
internal sealed class SharePointOnlineUpdateHelper : UpdateHelperBase
{
    public SharePointOnlineUpdateHelper(
        DataDiscoveryCoreSettingsFileReader coreSettingsFileReader,
        DataClassificationCacheVersionReader cacheVersionReader,
        ILogWriter logWriter) : base(coreSettingsFileReader, cacheVersionReader, logWriter)
    { }

    public override void Update()
    {
        LogWriter.TraceInformation("Fixing DataClassification Core Configuration.ini for SharePointOnline (if exists)");
        base.Update();
    }
}
