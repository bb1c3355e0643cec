/*
 * Serializers that map five object-model types to and from database strings. Each one supplies a
 * table name fetched from FormatStrings by a numeric key and hands both directions to conversion
 * extension methods on the value or on the string.
 */
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class BuiltInPermissionConverter : SerializerBase<BuiltInPermission>
{
    public override string TableName => FormatStrings.GetString(1048356246);

    public override string Serialize(BuiltInPermission value) => value.ToDb();

    public override BuiltInPermission Deserialize(string str) => str.DbToBuiltInPermission();
}

internal sealed class RouteConverter : SerializerBase<Route>
{
    public override string TableName => FormatStrings.GetString(1048355790);

    public override Route Deserialize(string str)
    {
        // Unlike the other converters, this one builds an empty Route and then fills it in place
        // with ToObjectModel. Anything that call does not set keeps the value the new Route
        // started with.
        var route = new Route();
        str.ToObjectModel(route);
        return route;
    }
    
    public override string Serialize(Route value) => value.ToDb();
}

internal sealed class PermissionConverter : SerializerBase<Permission>
{
    public override string TableName => FormatStrings.GetString(1048356126);

    public override string Serialize(Permission value) => value.ToDb();

    public override Permission Deserialize(string str) => str.DbToNode();
}

internal sealed class ServerCredentialsConverter : SerializerBase<ServerCredentials>
{
    public override string TableName => FormatStrings.GetString(1048355738);

    public override ServerCredentials Deserialize(string objectModel)
    {
        return objectModel.ToServerCredentialObjectModel();
    }

    public override string Serialize(ServerCredentials value)
    {
        // The credential identity is read from the value itself and passed to ToDb as a separate
        // argument.
        return value.ToDb(value.CredentialIdentity);
    }
}

internal sealed class RoleMembershipConverter : SerializerBase<RoleMembership>
{
    public override string TableName => FormatStrings.GetString(1048356151);

    public override RoleMembership Deserialize(string str)
    {
        return str.ToRoleMemberObjectModel();
    }
    
    public override string Serialize(RoleMembership value) => value.ToDb();
}
