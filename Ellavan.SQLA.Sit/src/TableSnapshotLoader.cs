using Ellavan.SQLA.Sit;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using Ellavan.SQLA.Sit.Snapshot.Writer;
using Ellavan.SQLA.Common.Helpers;
using System.Data;

/// <summary>
/// Tables scanner.
/// </summary>
internal class TableSnapshotLoader : ObjectLoaderBase<Table>, DatabaseCollector, IDbLoadable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TableSnapshotLoader"/> class.
    /// </summary>
    public TableSnapshotLoader(IDatabaseWriter entireDb) : base(entireDb) { }

    public override SitObjectType ObjectKind => SitObjectType.Table;

    protected override IDbCommand CreateCommand() => Database.CreateSqlCommand(DbObject.Name);
    
    protected override IDisposableConsumer<Table> CreateConsumer() => Writer.GetTablesConsumer();

    /// <summary>
    /// Creates a table from reader data.
    /// </summary>
    /// <param name="reader">Reader with current table information.</param>
    /// <returns>Instance of table, or <see langword="null"/> if the object is not a user table.</returns>
    protected override Table ReadObject(IDataReader reader) {
        var typeCode = SqlHelper.GetValue<string>(reader, "SOTypeCode");
        var typeDesc = SqlHelper.GetValue<string>(reader, "SOTypeDesc");
        var objectType = SecurityLoader.ToSqlObjectType(typeCode, typeDesc, Logger);
        // Anything but a user table gives null after tracing its type, and no table is built.
        if(objectType is not SqlObjectType.USER_TABLE) {
            Logger.TraceInformation(string.Format(Resources.TableImporter1, objectType));
            return null!;
        }

        var table = new Table { 
            SqlObjectType = objectType,
            SOTypeCode = typeCode,
            SOTypeDesc = typeDesc
        };
        // The type fields are set on the object before the shared columns are loaded into it.
        SecurityLoader.LoadSqlObject(reader, table, DbObject.MajorId, DbObject.Name);
        table.TextInRowLimit = SqlHelper.GetValue<int>(reader, "TextInRowLimit");
        table.LargeValueTypesOutOfRow = SqlHelper.GetValue<bool>(reader, "LargeValueTypesOutOfRow");
        table.LobDataSpaceId = SqlHelper.GetValue<int>(reader, "LobDataSpaceId");
        // This column is read only when the product version is at least Version12; otherwise the
        // flag is false.
        table.IsMemoryOptimized = ServerVersion >= SqlServerVersions.Version12? SqlHelper.GetValue<bool>(reader, "IsMemoryOptimized"):false;
        return table;
    }
}
