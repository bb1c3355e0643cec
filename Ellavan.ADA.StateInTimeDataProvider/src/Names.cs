// Constants and SchemaTableNames, written from their callers (the table writers, CsvReaderCache,
// PermissionsExporter, SchemaTables). Table names are the SiT node names of ServiceRecordSettingsNames.
// The column and node names are hidden in the product: as with the string-decoder stand-in, each holds
// its own name as text. The file extension and Guid format are their plainest working forms.
using Ellavan.ADA.StateInTimeDataProvider.CoreTransport;

internal static class Constants
{
    public const string ID = "ID";
    public const string OBJECT_GUID = "OBJECT_GUID";
    public const string OBJECT_NAME = "OBJECT_NAME";
    public const string PATH = "PATH";
    public const string DB_TYPE_ID = "DB_TYPE_ID";
    public const string CLIENT_ID = "CLIENT_ID";
    public const string DN_ID = "DN_ID";
    public const string OBJECTID = "OBJECTID";
    public const string AD_IAC_NODE = "AD_IAC_NODE";
    public const string CSV_FILE_EXT = ".csv";
    public const string GUID_FORMAT = "D";
}

internal static class SchemaTableNames
{
    public const string ObjectsTable = ServiceRecordSettingsNames.AdSitObjectsNodeType;
    public const string PermissionAccessMaskTable = ServiceRecordSettingsNames.AdSitPermissionAccessMaskNodeType;
    public const string SubjectsOnObjectsMapTable = ServiceRecordSettingsNames.AdSitSubjectsOnObjectsMapNodeType;
    public const string SchemaTable = ServiceRecordSettingsNames.AdSitSchemaNodeType;
    public const string PropertyValuesTable = ServiceRecordSettingsNames.AdSitPropertyValuesNodeType;
}
