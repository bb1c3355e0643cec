// Written from their callers (ResolverRegistry, PrincipalMapper, PrincipalInfoMapper,
// MemberSearchLookup): the kinds of directory object and the type names they are compared with. Both
// formatters give the Microsoft Graph "@odata.type" of each kind, the value SuperPrincipalObject
// carries; Primary's Role and Fallback's DirectoryRole are the same directory role.

internal enum ObjectKind
{
    User,
    Group,
    Role,
    DirectoryRole,
    ServicePrincipal,
    Device,
    OrgContact,
}

internal interface INameFormatter
{
    string FormatName(ObjectKind key);
}

internal static partial class ResolverRegistry
{
    private const string GraphTypePrefix = "#microsoft.graph.";

    /// <summary>One name per kind; Role is the directory role.</summary>
    private sealed class Single : ResolverBase
    {
        public Single()
        {
            cache[ObjectKind.User] = GraphTypePrefix + "user";
            cache[ObjectKind.Group] = GraphTypePrefix + "group";
            cache[ObjectKind.Role] = GraphTypePrefix + "directoryRole";
            cache[ObjectKind.ServicePrincipal] = GraphTypePrefix + "servicePrincipal";
            cache[ObjectKind.Device] = GraphTypePrefix + "device";
            cache[ObjectKind.OrgContact] = GraphTypePrefix + "orgContact";
        }
    }

    /// <summary>The same names, with the directory role under both of its kinds.</summary>
    private sealed class Multi : ResolverBase
    {
        public Multi()
        {
            foreach (ObjectKind kind in new[] { ObjectKind.User, ObjectKind.Group, ObjectKind.Role, ObjectKind.ServicePrincipal, ObjectKind.Device, ObjectKind.OrgContact })
                cache[kind] = ResolverRegistry.Primary.FormatName(kind);
            cache[ObjectKind.DirectoryRole] = cache[ObjectKind.Role];
        }
    }
}
