// Written from their callers (the converters in PermissionConverters.cs): the line forms of the
// permission, membership, route and credential kinds of the snapshot archive, lost from
// Ellavan.SQLA.Sit. They follow SerializationHelper's line format.
using System;
using System.Globalization;
using Ellavan.SQLA.Sit.ObjectModel;

internal static class ObjectModelLines
{
    private static int ParseInt(string value) => int.Parse(value, CultureInfo.InvariantCulture);

    private static TEnum ParseEnum<TEnum>(string value) => (TEnum)Enum.Parse(typeof(TEnum), value);

    public static string ToDb(this BuiltInPermission p) =>
        SerializationHelper.Join(SerializationHelper.GetEnumValue(p.Class), p.Name, p.PermType, p.CoveringName, SerializationHelper.GetEnumValue(p.ParentClass), p.ParentCoveringName);

    public static BuiltInPermission DbToBuiltInPermission(this string line)
    {
        string[] f = SerializationHelper.Split(line, 6);
        return new BuiltInPermission
        {
            Class = ParseEnum<PermissionClass>(f[0]),
            Name = f[1],
            PermType = f[2],
            CoveringName = f[3],
            ParentClass = ParseEnum<PermissionClass>(f[4]),
            ParentCoveringName = f[5]
        };
    }

    public static string ToDb(this Route route) => SerializationHelper.Join(route, Array.Empty<object>());

    public static void ToObjectModel(this string line, Route route) => SerializationHelper.Split(line, route);

    public static string ToDb(this Permission p) =>
        SerializationHelper.Join(p.Object.MajorId, p.Object.MinorId, SerializationHelper.GetEnumValue(p.Object.Type), p.Grantee, p.Grantor, p.PermType, p.Name, SerializationHelper.GetEnumValue(p.State));

    public static Permission DbToNode(this string line)
    {
        string[] f = SerializationHelper.Split(line, 8);
        return new Permission
        {
            Object = new SecurableObjectId { MajorId = ParseInt(f[0]), MinorId = ParseInt(f[1]), Type = ParseEnum<SecurableObjectType>(f[2]) },
            Grantee = ParseInt(f[3]),
            Grantor = ParseInt(f[4]),
            PermType = f[5],
            Name = f[6],
            State = ParseEnum<PermissionState>(f[7])
        };
    }

    public static string ToDb(this ServerCredentials credentials, string credentialIdentity) =>
        SerializationHelper.Join(credentials, new object[] { credentialIdentity });

    public static ServerCredentials ToServerCredentialObjectModel(this string line)
    {
        var credentials = new ServerCredentials();
        credentials.CredentialIdentity = SerializationHelper.Split(line, credentials, 1)[0];
        return credentials;
    }

    public static string ToDb(this RoleMembership m) => SerializationHelper.Join(m.Role, m.Member);

    public static RoleMembership ToRoleMemberObjectModel(this string line)
    {
        string[] f = SerializationHelper.Split(line, 2);
        return new RoleMembership { Role = ParseInt(f[0]), Member = ParseInt(f[1]) };
    }
}
