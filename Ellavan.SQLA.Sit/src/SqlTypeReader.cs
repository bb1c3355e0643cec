/*
 * Turns each type row into a SqlType that carries a kind, a navigation path and a schema parent,
 * and sends it to the writer's type consumer. A type that is not user-defined counts as a system
 * type. A user-defined one becomes a table type or a plain data type depending on is_table_type.
 * That category also names the middle folder of the path.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System;
using System.Data;
using Ellavan.SQLA.Common.Helpers;

/// <summary>
/// Reads data types for a single database, the one given by DbObject.
/// </summary>
internal class SqlTypeReader : ObjectLoaderBase<SqlType>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind
    {
        get
        {
            return SitObjectType.SqlType;
        }
    }

    protected override IDbCommand CreateCommand()
    {
        return this.Database.CreateTypesCommand(this.DbObject.Name);
    }

    protected override IDisposableConsumer<SqlType> CreateConsumer()
    {
        return this.Writer.GetTypeConsumer();
    }

    protected override SqlType ReadObject(IDataReader reader)
    {
        // schemaId is used below as ParentId.Id, tagged as a Schema within this database.
        var schemaId = SqlHelper.GetValue<int>(reader, "schema_id");
        var result = new SqlType();
        // This call runs first because the path built below reads result.Name.
        SecurityLoader.LoadSecurableObject(result, "user_type_id", reader);

        result.IsUserDefined = SqlHelper.GetValue<bool>(reader, "is_user_defined");
        result.IsAssemblyType = SqlHelper.GetValue<bool>(reader, "is_assembly_type");
        result.MaxLength = SqlHelper.GetValue<short>(reader, "max_length");

        string lastPathPart;
        if (!result.IsUserDefined)
        {
            result.SqlTypeType = SqlTypeType.SYSTEM_DATA_TYPES;
            lastPathPart = "System Data Types";
        }
        else
            if (!SqlHelper.GetValue<bool>(reader, "is_table_type"))
            {
                result.SqlTypeType = SqlTypeType.USER_DEFINED_DATA_TYPES;
                lastPathPart = "User-Defined Data Types";
            }
            else
        {
            result.SqlTypeType = SqlTypeType.USER_DEFINED_TABLE_TYPES;
            lastPathPart = "User-Defined Table Types";
        }

        // The last path part joins the schema name and the type name with a dot. For example,
        // schema "dbo" and user-defined data type "Phone" give the parts Programmability,
        // User-Defined Data Types and dbo.Phone, prefixed with the database name.
        result.Path = SecurityLoader.JoinPrefixedParts(this.DbObject.Name, new string[] { "Programmability", lastPathPart, SqlHelper.GetValue<string>(reader, "schema_name") + "." + result.Name });
        // The database's MajorId scopes both the type itself and its schema parent, so equal
        // schema ids in different databases stay distinct.
        result.DbScope = this.DbObject.MajorId;
        result.ParentId = new ObjectId { Id = schemaId, Type = ObjectType.Schema, DbScope = this.DbObject.MajorId };

        return result;
    }
}
