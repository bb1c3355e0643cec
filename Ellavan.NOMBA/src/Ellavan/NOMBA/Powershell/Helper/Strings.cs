namespace Ellavan.NOMBA.Powershell.Helper
{
    /// <summary>
    /// Names that LorveraSerializationTypeConverter looks for in a deserialized audit record (the
    /// string resource was not in the tree). SerializationData is the property PowerShell remoting
    /// gives an object it could not rebuild; the two type names are those of the source-folder and
    /// source-item lists in the binary form of a mailbox audit log record (inferred from the fields
    /// DataExtractor.UpdateEvent reads: PathName, and SourceItemId/Subject/FolderPathName).
    /// </summary>
    internal static class Strings
    {
        internal const string SERIALIZATIONDATA_PROPERTY = "SerializationData";
        internal const string DataExtractor_GroupConfiguration = "Microsoft.Exchange.Management.SystemConfigurationTasks.FolderAuditInfo";
        internal const string DataExtractor_UnitDictionary = "Microsoft.Exchange.Management.SystemConfigurationTasks.ItemAuditInfo";
    }
}
