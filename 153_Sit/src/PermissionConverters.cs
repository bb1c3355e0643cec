using Ellavan.SQLA.Sit.ObjectModel;

/// <summary>
/// Each converter pairs a Name with a round trip between the object model and its stored text form.
/// </summary>
internal sealed class BuiltInPermissionConverter : SerializerBase<BuiltInPermission>
{
    public string Name => FormatStrings.GetString(1048356246);

    public string ToString(BuiltInPermission value) => value.ToDb();

    public BuiltInPermission FromString(string str) => str.DbToBuiltInPermission();
}

internal sealed class RouteConverter : SerializerBase<Route>
{
    public string Name => FormatStrings.GetString(1048355790);

    /// <summary>
    /// The conversion fills a fresh Route in place rather than returning a new object.
    /// </summary>
    public Route FromString(string str)
    {
        var route = new Route();
        str.ToObjectModel(route);
        return route;
    }
    
    public string ToString(Route value) => value.ToDb();
}

internal sealed class PermissionConverter : SerializerBase<Permission>
{
    public string Name => FormatStrings.GetString(1048356126);

    public string ToString(Permission value) => value.ToDb();

    public Permission FromString(string str) => str.DbToNode();
}

internal sealed class ServerCredentialsConverter : SerializerBase<ServerCredentials>
{
    public string Name => FormatStrings.GetString(1048355738);

    public ServerCredentials FromString(string objectModel)
    {
        return objectModel.ToServerCredentialObjectModel();
    }

    public string ToString(ServerCredentials value)
    {
        // The text is built from the value together with its own CredentialIdentity.
        return value.ToDb(value.CredentialIdentity);
    }
}

internal sealed class RoleMembershipConverter : SerializerBase<RoleMembership>
{
    public string Name => FormatStrings.GetString(1048356151);

    public RoleMembership FromString(string str)
    {
        return str.ToRoleMemberObjectModel();
    }
    
    public string ToString(RoleMembership value) => value.ToDb();
}
