// The serializers of the snapshot kinds whose own were lost from Ellavan.SQLA.Sit (the archive
// writers and readers need one per kind). They follow the line format of SerializationHelper and the
// style of the serializers still in the tree.
using System;
using System.Globalization;
using Ellavan.SQLA.Sit.ObjectModel;

/// <summary>Kinds that hold only the common securable fields (like ContractSerializer).</summary>
internal sealed class SecurableSerializer<T> : SerializerBase<T> where T : SitSecurableObject, new()
{
    private readonly string tableName;

    public SecurableSerializer(string tableName)
    {
        this.tableName = tableName;
    }

    public override string TableName => tableName;

    public override string Serialize(T obj) => SerializationHelper.Join(obj, Array.Empty<object>());

    public override T Deserialize(string str)
    {
        var obj = new T();
        SerializationHelper.Split(str, obj);
        return obj;
    }
}

internal sealed class ServerSerializer : SerializerBase<Server>
{
    public override string TableName => "Server";

    public override string Serialize(Server s) =>
        SerializationHelper.Join(s, new object[] { s.Version, s.MachineName, s.ContainedDatabaseAuthentication, s.CommonCriteriaComplianceEnabled });

    public override Server Deserialize(string str)
    {
        var s = new Server();
        string[] f = SerializationHelper.Split(str, s, 4);
        s.Version = f[0] == null ? null : Version.Parse(f[0]);
        s.MachineName = f[1];
        s.ContainedDatabaseAuthentication = bool.Parse(f[2]);
        s.CommonCriteriaComplianceEnabled = bool.Parse(f[3]);
        return s;
    }
}

internal sealed class DatabaseSerializer : SerializerBase<Database>
{
    public override string TableName => "Database";

    public override string Serialize(Database d) =>
        SerializationHelper.Join(d, new object[] { SerializationHelper.GetEnumValue(d.State), SerializationHelper.GetEnumValue(d.UserAccess), d.IsAutoShrink, d.IsReadOnly, d.IsEncrypted,
            d.SourceDatabaseId, d.Containment.HasValue ? SerializationHelper.GetEnumValue(d.Containment.Value) : null, d.IsAg, d.IsInvalid, d.DboId, d.Size });

    public override Database Deserialize(string str)
    {
        var d = new Database();
        string[] f = SerializationHelper.Split(str, d, 11);
        d.State = (DbState)Enum.Parse(typeof(DbState), f[0]);
        d.UserAccess = (DbUserAccess)Enum.Parse(typeof(DbUserAccess), f[1]);
        d.IsAutoShrink = bool.Parse(f[2]);
        d.IsReadOnly = bool.Parse(f[3]);
        d.IsEncrypted = bool.Parse(f[4]);
        d.SourceDatabaseId = f[5] == null ? (int?)null : int.Parse(f[5], CultureInfo.InvariantCulture);
        d.Containment = f[6] == null ? (Containment?)null : (Containment)Enum.Parse(typeof(Containment), f[6]);
        d.IsAg = bool.Parse(f[7]);
        d.IsInvalid = bool.Parse(f[8]);
        d.DboId = int.Parse(f[9], CultureInfo.InvariantCulture);
        d.Size = long.Parse(f[10], CultureInfo.InvariantCulture);
        return d;
    }
}

internal sealed class ServerRoleSerializer : SerializerBase<ServerRole>
{
    public override string TableName => "ServerRole";

    public override string Serialize(ServerRole r) => SerializationHelper.Join(r, new object[] { r.Sid, r.IsFixedRole, r.IsDisabled });

    public override ServerRole Deserialize(string str)
    {
        var r = new ServerRole();
        string[] f = SerializationHelper.Split(str, r, 3);
        r.Sid = f[0];
        r.IsFixedRole = bool.Parse(f[1]);
        r.IsDisabled = bool.Parse(f[2]);
        return r;
    }
}

internal sealed class UserSerializer : SerializerBase<User>
{
    public override string TableName => "User";

    public override string Serialize(User u) =>
        SerializationHelper.Join(u, new object[] { SerializationHelper.GetEnumValue(u.UserType), u.AuthenticationType.HasValue ? SerializationHelper.GetEnumValue(u.AuthenticationType.Value) : null, u.Sid });

    public override User Deserialize(string str)
    {
        var u = new User();
        string[] f = SerializationHelper.Split(str, u, 3);
        u.UserType = (DbPrincipalType)Enum.Parse(typeof(DbPrincipalType), f[0]);
        u.AuthenticationType = f[1] == null ? (DbPrincipalAuthType?)null : (DbPrincipalAuthType)Enum.Parse(typeof(DbPrincipalAuthType), f[1]);
        u.Sid = f[2];
        return u;
    }
}

internal sealed class SqlTypeSerializer : SerializerBase<SqlType>
{
    public override string TableName => "Type";

    public override string Serialize(SqlType t) =>
        SerializationHelper.Join(t, new object[] { SerializationHelper.GetEnumValue(t.SqlTypeType), t.IsUserDefined, t.IsAssemblyType, t.MaxLength });

    public override SqlType Deserialize(string str)
    {
        var t = new SqlType();
        string[] f = SerializationHelper.Split(str, t, 4);
        t.SqlTypeType = (SqlTypeType)Enum.Parse(typeof(SqlTypeType), f[0]);
        t.IsUserDefined = bool.Parse(f[1]);
        t.IsAssemblyType = bool.Parse(f[2]);
        t.MaxLength = short.Parse(f[3], CultureInfo.InvariantCulture);
        return t;
    }
}

internal sealed class SqlObjectSerializer : SerializerBase<SqlObject>
{
    public override string TableName => "Object";

    public override string Serialize(SqlObject o) =>
        SerializationHelper.Join(o, new object[] { SerializationHelper.GetEnumValue(o.SqlObjectType), o.SOTypeCode, o.SOTypeDesc });

    public override SqlObject Deserialize(string str)
    {
        var o = new SqlObject();
        string[] f = SerializationHelper.Split(str, o, 3);
        o.SqlObjectType = (SqlObjectType)Enum.Parse(typeof(SqlObjectType), f[0]);
        o.SOTypeCode = f[1];
        o.SOTypeDesc = f[2];
        return o;
    }
}

internal sealed class DatabaseFileSerializer : SerializerBase<DatabaseFile>
{
    public override string TableName => "DatabaseFile";

    public override string Serialize(DatabaseFile d) => SerializationHelper.Join(new object[] { d.FileName, d.FileGroup, SerializationHelper.GetEnumValue(d.Usage) });

    public override DatabaseFile Deserialize(string str)
    {
        string[] f = SerializationHelper.Split(str, 3);
        return new DatabaseFile { FileName = f[0], FileGroup = f[1], Usage = (DatabaseFileUsage)Enum.Parse(typeof(DatabaseFileUsage), f[2]) };
    }
}
