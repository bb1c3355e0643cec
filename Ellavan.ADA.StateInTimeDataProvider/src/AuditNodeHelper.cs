/*
 * Static helpers that build and read IACNode trees. They create typed nodes, write binary, boolean
 * and typed attributes, and add ACE permission, actor and snapshot-date children. On the read
 * side, Try-style getters succeed only when the attribute exists and is non-empty.
 * ParseCookieFromCommand turns a command either into a deserialized EffectivePermissionsCookie or
 * into a new one assembled from separate parameters. Every node and attribute name is a
 * ResourceStrings key, so writers and readers must use the same key. For example, SetBinaryAsHex,
 * CreateBinaryNode, ParseCookieFromCommand and TryGetBinaryAttribute all share one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.StateInTimeDataProvider;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCore;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Text;
using Ellavan.Common.Services.Time;

using DataType = Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions.DataType;
using ManagedObjectItemsCollection = System.Collections.ObjectModel.Collection<Ellavan.Common.Messaging.CommandParameter>;
using ManagedObjectItem = Ellavan.Common.Messaging.CommandParameter;

internal static class AuditNodeHelper
{
    /// <summary>
    /// This is the generic COM failure HRESULT 0x80004005. The unchecked cast lets it wrap to its
    /// negative int value.
    /// </summary>
    private const int E_FAIL = unchecked((int)0x80004005);

    public static IACNode CreateNode(string nodeType, string nodeSubType)
    {
        // A null subtype selects the factory overload that takes only a type.
        if (nodeSubType != null)
            return ACNodeFactory.CreateNode(nodeType, nodeSubType);
        return ACNodeFactory.CreateNode(nodeType);
    }

    /// <summary>
    /// This always throws and never returns. The IACNode return type only lets it stand where a
    /// node is expected.
    /// </summary>
    public static IACNode ThrowNodeError()
    {
        throw new Hrx(E_FAIL);
    }

    public static IACNode CreateRootNode()
    {
        return CreateNode(ResourceStrings.GetString(-655395830), ResourceStrings.GetString(-655395777));
    }

    /// <summary>
    /// The bytes are stored as hex text under the same key that other helpers use for raw bytes.
    /// The same node is returned for chaining.
    /// </summary>
    public static IACNode SetBinaryAsHex(IACNode objNode, byte[] source)
    {
        objNode.SetAttribute(ResourceStrings.GetString(-655395809), StringUtils.ToHexString(source));
        return objNode;
    }

    public static IACNode SetBoolAttribute(IACNode objNode, bool fileDataBlocked)
    {
        objNode.SetAttribute(ResourceStrings.GetString(-655395788), fileDataBlocked);
        return objNode;
    }

    /// <summary>
    /// First the permission node and the item's own actor node are added to nodeAce, then the
    /// passed nodeActor. That leaves three new children, and nodeAce itself is returned.
    /// </summary>
    public static IACNode AddDescriptorChild(IACNode nodeAce, IACNode nodeActor, EffectivePermissionsMetadata item)
    {
        AddPermissionToAce(nodeAce, item.GetSchema());
        AddActorToAceNode(nodeAce, item);
        nodeAce.AddChild(nodeActor);
        return nodeAce;
    }

    /// <summary>
    /// The arrays are parallel and indexed by schema, so values and types must be at least as long
    /// as schema. Any type other than the four handled is skipped. For example, schema ["a","b"],
    /// types [Int32, MVString] and values ["7","x;y"] give a=7 and b=["x","y"]. All attributes go
    /// onto one new child named by a fresh GUID.
    /// </summary>
    public static void AddTypedAttributes(IACNode target, string[] values, DataType[] types, string[] schema)
    {
        var record = CreateNode(Guid.NewGuid().ToString(), null);
        for (int i = 0; i < schema.Length; i++)
        {
            if (types[i] == DataType.Int32)
            {
                // Convert.ToInt32 turns null into 0 and throws FormatException for non-numeric
                // text.
                record.SetAttribute(schema[i], Convert.ToInt32(values[i]));
                continue;
            }

            if (types[i] == DataType.MVString)
            {
                record.SetAttribute(schema[i], Split(values[i]));
                continue;
            }
            if (types[i] == DataType.String)
            {
                record.SetAttribute(schema[i], CharacterEscaper.UnescapeString(values[i]));
                continue;
            }
            if (types[i] == DataType.Guid)
            {
                // new Guid throws on null or malformed text.
                record.SetAttribute(schema[i], new Guid(values[i]));
            }
        }
        target.AddChild(record);
    }

    /// <summary>
    /// Returns String.Empty rather than failing when the child is missing or its attribute is
    /// absent or empty.
    /// </summary>
    public static string GetChildStringAttribute(IACNode data)
    {
        if (HasChild(data, ResourceStrings.GetString(-655395803)))
        {
            IACNode state = data.GetChildByName(ResourceStrings.GetString(-655395803));
            if (HasNonEmptyAttribute(state, ResourceStrings.GetString(-655395753)))
            {
                return state.GetAttributeString(ResourceStrings.GetString(-655395753));
            }
        }
        return String.Empty;
    }

    public static IACNode CreateBinaryNode(byte[] cookieData)
    {
        IACNode msgNodeCookie = CreateNode(ResourceStrings.GetString(-655395764), null);
        msgNodeCookie.SetAttribute(ResourceStrings.GetString(-655395809), cookieData);
        return msgNodeCookie;
    }

    public static IACNode CreateEmptyNode()
    {
        return CreateNode(ResourceStrings.GetString(-655395723), null);
    }

    /// <summary>
    /// If a binary parameter is present, its hex text is decoded and deserialized, and all other
    /// parameters are ignored. Otherwise a new cookie with a fresh Id is filled from parameters
    /// matched case-insensitively. Unknown names are ignored, and fields with no parameter keep
    /// their defaults.
    /// </summary>
    public static EffectivePermissionsCookie ParseCookieFromCommand(Ellavan.Common.Messaging.Command cookie)
    {
        ManagedObjectItemsCollection collection = cookie.Parameters;
        // This match is case-sensitive, unlike the names in the fallback loop, and the first match
        // wins.
        ManagedObjectItem param = collection.FirstOrDefault(p => p.Name.Equals(ResourceStrings.GetString(-655395809)));
        EffectivePermissionsCookie permissionsCookie;
        if (param != null)
        {
            permissionsCookie = SerializeHelper.Deserialize<EffectivePermissionsCookie>(StringUtils.HexStringToByteArray(param.Value.ToString()));
        }
        else
        {
            permissionsCookie = new EffectivePermissionsCookie {Id = Guid.NewGuid()};

            foreach (var item in cookie.Parameters)
            {
                // If a name repeats, the later parameter overwrites the earlier value.
                if (item.Name.EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-655395684)))
                    permissionsCookie.ManagedObjectGuid = new Guid(item.Value.ToString());
                else if (item.Name.EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-655395708)))
                {
                    DateTime value;
                    // An unparsable date is logged and skipped, so SnapshotDateTime keeps its
                    // default instead of the parse failing.
                    if (!DateTimeFunctions.TryParceIso8601String(item.Value.ToString(), out value))
                    {
                        Trace.TraceError(string.Format(ResourceStrings.GetString(-655395670), item.Value));
                        continue;
                    }
                    permissionsCookie.SnapshotDateTime = value;

                }
                else if (item.Name.EqualsOrdinalIgnoreCase(ResourceStrings.GetString(-655395607)))
                    permissionsCookie.BatchSize = Convert.ToInt32(item.Value);
            }
        }

        return permissionsCookie;
    }

    /// <summary>
    /// source stays null whenever false is returned.
    /// </summary>
    public static bool TryGetBinaryAttribute(IACNode data, out byte[] source)
    {
        source = null;
        if (HasNonEmptyAttribute(data, ResourceStrings.GetString(-655395809)))
        {
            source = data.GetAttributeBinary(ResourceStrings.GetString(-655395809));
            return true;
        }
        return false;
    }

    /// <summary>
    /// A result root node that carries the failure message attribute.
    /// </summary>
    public static IACNode CreateFailureNode()
    {
        IACNode nodeMsgInformation = CreateRootNode();
        nodeMsgInformation.SetAttribute(ResourceStrings.GetString(-655395559), ResourceStrings.GetString(-655395563));
        return nodeMsgInformation;
    }

    /// <summary>
    /// source stays 0 whenever false is returned.
    /// </summary>
    public static bool TryGetIntAttribute(IACNode data, out int source)
    {
        source = 0;

        if (HasNonEmptyAttribute(data, ResourceStrings.GetString(-655395535)))
        {
            source = data.GetAttributeInt32(ResourceStrings.GetString(-655395535));

            return true;
        }
        return false;
    }
    public static bool TryGetBatchSize(IACNode data, out int source)
    {
        source = 0;

        if (HasNonEmptyAttribute(data, ResourceStrings.GetString(-655395607)))
        {
            source = data.GetAttributeInt32(ResourceStrings.GetString(-655395607));

            return true;
        }
        return false;
    }

    /// <summary>
    /// A missing attribute is treated the same as an empty one.
    /// </summary>
    public static bool HasNonEmptyAttribute(IACNode data, string attributeName)
    {
        IACNodeAttribute attribute = data.CheckAttribute(attributeName);
        return attribute != null && attribute.Empty == false;
    }

    public static bool HasChild(IACNode data, string nodeName)
    {
        return data.GetChildByName(nodeName) != null;
    }


    /// <summary>
    /// Adds one row named by aclId, holding one GUID-named child per date with that date as ISO
    /// 8601 text. An empty sequence still adds the row, just with no children.
    /// </summary>
    public static void AddSnapshotDates(IACNode targetNode, Guid aclId, IEnumerable<DateTime> inheritedAclSnapshotDates)
    {
        DateTime dt = default(DateTime);
        IACNode nodeInheritedAclIdRow = CreateNode(aclId.ToString(), null);
        foreach (DateTime item in inheritedAclSnapshotDates)
        {
            dt = item;
            AddSnapshotDateToNode(nodeInheritedAclIdRow, dt);
        }
        targetNode.AddChild(nodeInheritedAclIdRow);
    }



    /// <summary>
    /// Returns the target node, not the new date node.
    /// </summary>
    private static IACNode AddSnapshotDateToNode(IACNode targetNode, DateTime recordStart)
    {
        IACNode node = CreateNode(Guid.NewGuid().ToString(), null);
        node.SetAttribute(ResourceStrings.GetString(-655395708), DateTimeFunctions.DateTimeToIso8601String(recordStart));
        targetNode.AddChild(node);
        return targetNode;
    }

    /// <summary>
    /// The permission is stored as its ToString text, and the new permission node is returned.
    /// </summary>
    private static IACNode AddPermissionToAce(IACNode nodeAce, EffectivePermissionsSchema permission)
    {
        IACNode nodePermission = CreateNode(
            ResourceStrings.GetString(-655395493), ResourceStrings.GetString(-655395493));

        nodePermission.SetAttribute(
            ResourceStrings.GetString(-655395498), permission.ToString());

        nodeAce.AddChild(nodePermission);
        return nodePermission;
    }

    /// <summary>
    /// Both the actor node, named by GetId, and its child, named by GetGroupId, carry the item's
    /// name, with null stored as empty.
    /// </summary>
    private static IACNode AddActorToAceNode(IACNode nodeAce, EffectivePermissionsMetadata item)
    {
        IACNode nodeActor = CreateNode(item.GetId().ToString(),
            ResourceStrings.GetString(-655395517));

        nodeActor.SetAttribute(ResourceStrings.GetString(-655395465), item.GetName() ?? string.Empty);

        IACNode sidNode = CreateNode(item.GetGroupId().ToString(),
            ResourceStrings.GetString(-655395425));
        sidNode.SetAttribute(ResourceStrings.GetString(-655395446), item.GetName() ?? string.Empty);
        nodeActor.AddChild(sidNode);
        nodeAce.AddChild(nodeActor);
        return nodeActor;
    }


    /// <summary>
    /// The text is split on every ';' before unescaping. For example, "a;b" gives two values and ""
    /// gives one empty value.
    /// </summary>
    private static string[] Split(string value)
    {
        string[] split = value.Split(';');
        return split.Select(s => CharacterEscaper.UnescapeString(s)).ToArray();
    }
}
