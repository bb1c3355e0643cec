/*
 * Maps each row of the current database's column query to a Column that goes to the writer's
 * column consumer. Its ObjectLoaderBase overrides supply the query, the consumer and the per-row
 * mapping. Each column is scoped to this database and to its owning object id, and gets a dotted
 * path when the parent object's path can be built.
 */
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System;
using System.Data;

internal sealed class ColumnLoader : ObjectLoaderBase<Column>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.Column;

    protected override IDbCommand CreateCommand()
    {
        return Database.GetColumnCommand(DbObject.Name);
    }

    protected override IDisposableConsumer<Column> CreateConsumer()
    {
        return Writer.GetColumnConsumer();
    }

    protected override Column ReadObject(IDataReader reader)
    {
        // The object id fills MajorId, ObjectScope and ParentId, so it is read once.
        int id = reader.GetValue<int>("object_id");


        Column r = new Column
        {
            MajorId = id,
            MinorId = reader.GetValue<int>("column_id"),
            Name = reader.GetValue<string>("name"),

            TypeId = reader.GetValue<int>("system_type_id"),
            IsNullable = reader.GetValue<bool>("is_nullable"),
            DbScope = this.DbObject.MajorId,

            // object scope is set to object id
            ObjectScope = id,

            // and object parent is set as well
            ParentId = new ObjectId
            {
                Id = id,
                Type = ObjectType.Object,
                DbScope = this.DbObject.MajorId
            }
        };

        // Path is set only when a parent path exists, joining it to the column name with a dot.
        string parent = GetParent(reader);
        if (!String.IsNullOrEmpty(parent))
            r.Path = SecurityLoader.JoinParts(new string[] { parent, ".", r.Name });

        return r;
    }

    private string GetParent(IDataReader reader)
    {
        // Columns 5 and 4 are read by position rather than by name, giving the schema and type
        // passed to ToSqlObjectType.
        string schema = reader.GetValue<string>(5);
        string type = reader.GetValue<string>(4);

        var pType = SecurityLoader.ToSqlObjectType(schema, type, Logger);

        string database = reader.GetValue<string>("database_name");
        string owner = reader.GetValue<string>("schema_name");
        string parent = reader.GetValue<string>("object_name");

        string path = SecurityLoader.BuildObjectPath(pType, this.DbObject.Name, database, owner, parent);
        return path;
    }
}
