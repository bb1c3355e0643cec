/*
 * Converts object-model values into display text and into delimited strings and back. Two static
 * lookup classes fill dictionaries in their static constructors and turn a securable kind or
 * object type into a lowercase label, throwing for any key not registered. Three serializers, all
 * built on SerializerBase, flatten an object into one string with SerializationHelper.Join and
 * rebuild it with SerializationHelper.Split. Each Serialize and its Deserialize must agree on
 * field order and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;

internal static class PermissionClassNames
{
    /// <summary>
    /// Filled once by the static constructor and only read afterwards; any SecurableTarget not
    /// added there makes GetPermissionName throw.
    /// </summary>
    static Dictionary<SecurableTarget, string> securableKindDict = new Dictionary<SecurableTarget, string>();

    /// <summary>
    /// Keys come from both PermissionClass and SecurableSubClasses, so a general class and its
    /// subclasses get separate labels. Assigning through the indexer means a repeated key keeps the
    /// last label rather than throwing. SystemTable, InternalTable and Table all share the label
    /// "table".
    /// </summary>
    static PermissionClassNames()
    {
        securableKindDict[PermissionClass.SERVER_ROLE] = "server role";
        securableKindDict[PermissionClass.ENDPOINT] = "endpoint";
        securableKindDict[PermissionClass.AVAILABILITY_GROUP] = "availability group";
        securableKindDict[PermissionClass.LOGIN] = "login";
        securableKindDict[SecurableSubClasses.LoginMappedToCertOrKey] = "login mapped to certificate or key";
        securableKindDict[PermissionClass.DATABASE] = "database";
        securableKindDict[PermissionClass.REMOTE_SERVICE_BINDING] = "remote service binding";
        securableKindDict[PermissionClass.SEARCH_PROPERTY_LIST] = "search property list";
        securableKindDict[PermissionClass.ASSEMBLY] = "assembly";
        securableKindDict[PermissionClass.ROUTE] = "route";
        securableKindDict[PermissionClass.MESSAGE_TYPE] = "message type";
        securableKindDict[PermissionClass.FULLTEXT_CATALOG] = "full-text catalog";
        securableKindDict[PermissionClass.SYMMETRIC_KEY] = "symmetric key";
        securableKindDict[PermissionClass.ASYMMETRIC_KEY] = "asymmetric key";
        securableKindDict[PermissionClass.SCHEMA] = "schema";
        securableKindDict[PermissionClass.CONTRACT] = "contract";
        securableKindDict[PermissionClass.SERVICE] = "service";
        securableKindDict[PermissionClass.FULLTEXT_STOPLIST] = "full-text stoplist";
        securableKindDict[PermissionClass.CERTIFICATE] = "certificate";
        securableKindDict[PermissionClass.DATABASE_SCOPED_CREDENTIAL] = "database scoped credential";
        securableKindDict[PermissionClass.APPLICATION_ROLE] = "application role";
        securableKindDict[PermissionClass.ROLE] = "role";
        securableKindDict[PermissionClass.XML_SCHEMA_COLLECTION] = "XML schema collection";
        securableKindDict[PermissionClass.TYPE] = "type";
        securableKindDict[PermissionClass.EXTERNAL_LANGUAGE] = "external language";
        securableKindDict[PermissionClass.USER] = "user";
        securableKindDict[SecurableSubClasses.UserMappedToCertOrKey] = "user mapped to certificate or key";
        securableKindDict[SecurableSubClasses.Sequence] = "sequence";
        securableKindDict[SecurableSubClasses.Synonym] = "synonym";
        securableKindDict[SecurableSubClasses.SecurityPolicy] = "SecurityPolicy";
        securableKindDict[SecurableSubClasses.ServiceQueue] = "service queue";
        securableKindDict[SecurableSubClasses.ScalarOrAggregateFunction] = "scalar/aggregate function";
        securableKindDict[SecurableSubClasses.SystemTable] = "table";
        securableKindDict[SecurableSubClasses.InternalTable] = "table";
        securableKindDict[SecurableSubClasses.Table] = "table";
        securableKindDict[SecurableSubClasses.View] = "view";
        securableKindDict[SecurableSubClasses.ClrOrMultiStatementTvf] = "CLR/multi-statement TVF";
        securableKindDict[SecurableSubClasses.InlineTvf] = "inline TVF";
        securableKindDict[SecurableSubClasses.StoredProcedure] = "stored procedure";
        securableKindDict[PermissionClass.CREDENTIAL] = "credential";
        securableKindDict[PermissionClass.OBJECT] = "object";
    }

    /// <summary>
    /// Resolves a label by exact key lookup, with no fallback to a parent class, so a subclass
    /// without its own entry fails just like an unknown value.
    /// </summary>
    public static string GetPermissionName(SecurableTarget securableClass)
    {
        if (securableKindDict.TryGetValue(securableClass, out string name))
        {
            return name;
        }
        else
        {
            // The unknown value is carried in the exception as its actual value, so the caller can
            // see which kind had no label.
            throw new ArgumentOutOfRangeException("PermissionClassEnum", securableClass, null);
        }
    }
}

internal sealed class PartitionSchemeSerializer : SerializerBase<PartitionScheme>
{
    public override string Serialize(PartitionScheme obj)
    {
        // Writes four fields in the order Id, Name, IsDefault, IsSystem; Deserialize reads
        // elements 0 to 3 in the same order.
        return SerializationHelper.Join(obj.Id, obj.Name, obj.IsDefault, obj.IsSystem);
    }

    public override PartitionScheme Deserialize(string str)
    {
        // Asks Split for exactly four fields. int.Parse and bool.Parse throw if a field does not
        // hold the expected text, so a malformed string fails here rather than producing a partly
        // filled object.
        string[] elements = SerializationHelper.Split(str, 4);
        return new PartitionScheme()
        {
            Id = int.Parse(elements[0]),
            Name = elements[1],
            IsDefault = bool.Parse(elements[2]),
            IsSystem = bool.Parse(elements[3])
        };
    }

    public override string TableName => string.Empty;
}

/// <summary>
/// Covers only four object types (server, server role, endpoint, availability group); any other
/// ObjectType throws.
/// </summary>
internal static class ObjectTypeNames
{
    private static Dictionary<ObjectType, string> securityObjectTypeDict = new Dictionary<ObjectType, string>();

    static ObjectTypeNames()
    {
        securityObjectTypeDict[ObjectType.Server] = "server";
        securityObjectTypeDict[ObjectType.ServerRole] = "server role";
        securityObjectTypeDict[ObjectType.EndPoint] = "endpoint";
        securityObjectTypeDict[ObjectType.AvailabilityGroup] = "availability group";
    }

    public static string GetObjectTypeName(ObjectType securityObjectType)
    {
        if (securityObjectTypeDict.TryGetValue(securityObjectType, out var name))
        {
            return name;
        }
        else
        {
            throw new ArgumentOutOfRangeException("ObjectType", securityObjectType, null);
        }
    }
}

internal sealed class HttpEndPointSerializer : SerializerBase<HttpEndPoint>
{
    public override string Serialize(HttpEndPoint obj)
    {
        // The endpoint object goes first, followed by 19 values. Their positions are the indices
        // Deserialize reads: Protocol is 0, ClearPort is 7, SslPort is 9 and IsCompressionEnabled
        // is 18. Inserting a field here means shifting every index after it in Deserialize.
        return SerializationHelper.Join(obj,
            SerializationHelper.GetEnumValue(obj.Protocol),
            SerializationHelper.GetEnumValue(obj.EndPointType),
            SerializationHelper.GetEnumValue(obj.State),
            obj.IsAdmin,
            obj.Site,
            obj.Url,
            obj.IsClearPortEnabled,
            obj.ClearPort,
            obj.IsSslPortEnabled,
            obj.SslPort,
            obj.IsAnonymousEnabled,
            obj.IsBasicAuthEnabled,
            obj.IsDigestAuthEnabled,
            obj.IsKerberosAuthEnabled,
            obj.IsNtlmAuthEnabled,
            obj.IsIntegratedAuthEnabled,
            obj.AuthorizationRealm,
            obj.DefaultLogonName,
            obj.IsCompressionEnabled);
    }

    public override HttpEndPoint Deserialize(string str)
    {
        var endPoint = new HttpEndPoint();
        // The new endpoint is passed to Split along with the expected count of 19, so f holds
        // exactly the 19 values written after the object in Serialize.
        string[] f = SerializationHelper.Split(str, endPoint, 19);
        // Enum.Parse accepts either a member name or its numeric text, so it can read back
        // whatever GetEnumValue wrote for Protocol, EndPointType and State.
        endPoint.Protocol = (EndPointProtocol)Enum.Parse(typeof(EndPointProtocol), f[0]);
        endPoint.EndPointType = (EndPointType)Enum.Parse(typeof(EndPointType), f[1]);
        endPoint.State = (EndPointState)Enum.Parse(typeof(EndPointState), f[2]);
        endPoint.IsAdmin = bool.Parse(f[3]);
        endPoint.Site = f[4];
        endPoint.Url = f[5];
        endPoint.IsClearPortEnabled = bool.Parse(f[6]);
        // A null field becomes a null port, so an endpoint with no clear port survives the round
        // trip. Only ClearPort and SslPort are checked this way; a null in any bool field makes
        // bool.Parse throw.
        endPoint.ClearPort = f[7] == null ? (int?)null : int.Parse(f[7]);
        endPoint.IsSslPortEnabled = bool.Parse(f[8]);
        endPoint.SslPort = f[9] == null ? (int?)null : int.Parse(f[9]);
        endPoint.IsAnonymousEnabled = bool.Parse(f[10]);
        endPoint.IsBasicAuthEnabled = bool.Parse(f[11]);
        endPoint.IsDigestAuthEnabled = bool.Parse(f[12]);
        endPoint.IsKerberosAuthEnabled = bool.Parse(f[13]);
        endPoint.IsNtlmAuthEnabled = bool.Parse(f[14]);
        endPoint.IsIntegratedAuthEnabled = bool.Parse(f[15]);
        endPoint.AuthorizationRealm = f[16];
        endPoint.DefaultLogonName = f[17];
        endPoint.IsCompressionEnabled = bool.Parse(f[18]);
        return endPoint;
    }

    public override string TableName => string.Empty;
}

internal sealed class AvailabilityGroupSerializer : SerializerBase<AvailabilityGroup>
{
    public override AvailabilityGroup Deserialize(string str)
    {
        // Unlike the other serializers, no extra fields are written or read: the whole round trip
        // is the group object passed to Join and to Split.
        AvailabilityGroup group = new AvailabilityGroup();
        SerializationHelper.Split(str, group);
        return group;
    }

    public override string Serialize(AvailabilityGroup obj)
    {
        return SerializationHelper.Join(obj);
    }

    public override string TableName => string.Empty;
}
