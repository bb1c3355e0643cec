// Stands in for the string resources NwResource (the path categories of the snapshot objects),
// whose .resx was not in the tree. The names are plain in the code; each text is the plain meaning
// of its name.
internal static class NwResource
{
    internal const string DatabaseScopedCredential_ObjPath = "Database Scoped Credential";
    internal const string SQL_ApplicationRole_ObjPath = "Application Role";
    internal const string SQL_Assembly_ObjPath = "Assembly";
    internal const string SQL_AsymmetricKey_ObjPath = "Asymmetric Key";
    internal const string SQL_Certificate_ObjPath = "Certificate";
    internal const string SQL_Contract_ObjPath = "Contract";
    internal const string SQL_DatabaseScopedCredential_ObjPath = "Database Scoped Credential";
    internal const string SQL_Database_ObjPath = "Database";
    internal const string SQL_DbBackup_ObjPath = "Db Backup";
    internal const string SQL_DbFile_ObjPath = "Db File";
    internal const string SQL_ExternalLanguage_ObjPath = "External Language";
    internal const string SQL_FileGroup_ObjPath = "File Group";
    internal const string SQL_FullTextCatalog_ObjPath = "Full Text Catalog";
    internal const string SQL_FullTextStopList_ObjPath = "Full Text Stop List";
    internal const string SQL_MessageType_ObjPath = "Message Type";
    internal const string SQL_RemoteServiceBinding_ObjPath = "Remote Service Binding";
    internal const string SQL_Route_ObjPath = "Route";
    internal const string SQL_Schema_ObjPath = "Schema";
    internal const string SQL_SearchPropertyList_ObjPath = "Search Property List";
    internal const string SQL_Service_ObjPath = "Service";
    internal const string SQL_SymmetricKey_ObjPath = "Symmetric Key";
    internal const string SQL_TcpEndpointsObjPath = "Tcp Endpoints";
    internal const string SQL_Type_ObjPath = "Type";
    internal const string SQL_XmlSchemaCollection_ObjPath = "Xml Schema Collection";
    internal const string SerhForestObjType_AvailabilityGroups = "Availability Groups";
}
