// Written from their callers: bases of Ellavan.SQLA.Sit lost with the rest of their classes. Only
// what the callers show is here.
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;

/// <summary>
/// Writes the ACLs of the import to the store (ImportTypes' Write*Acls, AddAclEntry). Each rule
/// becomes an entry whose subject is its principal's node and whose permission object is the
/// ConfRep value a subclass makes of the rule's settings (ConfigValueProvider); one permission
/// object is written per distinct settings. Each ACL goes to the store with a new id.
/// </summary>
internal abstract class ImportContext
{
    protected readonly int? ParentId;
    protected readonly BulkDataManager DataManager;
    protected readonly IDictionary<int, SessionToken> Principals;
    private readonly Dictionary<SettingsSource, int> permissionObjectIds = new Dictionary<SettingsSource, int>();

    protected ImportContext(int? parentId, BulkDataManager dataManager, IDictionary<int, SessionToken> principals)
    {
        ParentId = parentId;
        DataManager = dataManager;
        Principals = principals;
    }

    protected abstract IConfRepObjectValue2 FindValue(SettingsSource key);

    /// <summary>
    /// The ACL of one object: its rules under aclType. An ACL given as a permission root is
    /// written as the object's own; otherwise as inherited.
    /// </summary>
    public void WriteAcls(KeyValuePair<int, ICollection<AclEntry>> acl, ConfRepACLType aclType, bool isPermissionRoot)
    {
        var entries = new List<IConfRepSecurityEntry>();
        foreach (AclEntry rule in acl.Value)
            entries.Add(new ConfRepSecurityEntry(Principals[rule.GetPrincipalId()].GetToken(), GetPermissionObjectId(rule.GetSettings())));
        var aclId = Guid.NewGuid();
        var value = new ConfRepSecurityValue2((int)aclType, !isPermissionRoot, entries);
        DataManager.WriteSecurity(new[] { new KeyValuePair<int, Guid>(acl.Key, aclId) },
            new[] { new KeyValuePair<Guid, IConfRepSecurityValue2>(aclId, value) }, !isPermissionRoot);
    }

    public void AddAclEntries<T>(IEnumerable<KeyValuePair<int, T>> acls, ConfRepACLType aclType, bool isPermissionRoot) where T : ICollection<AclEntry>
    {
        foreach (KeyValuePair<int, T> acl in acls)
            WriteAcls(new KeyValuePair<int, ICollection<AclEntry>>(acl.Key, acl.Value), aclType, isPermissionRoot);
    }

    private int GetPermissionObjectId(SettingsSource settings)
    {
        int id;
        if (!permissionObjectIds.TryGetValue(settings, out id))
        {
            IConfRepObjectValue2 value = FindValue(settings);
            id = ParentId.HasValue ? DataManager.Write(value, ParentId.Value) : DataManager.Write(value);
            permissionObjectIds.Add(settings, id);
        }
        return id;
    }
}

internal partial class ImportTypes
{
    /// <summary>One rule (the bits in the third slot, CreateAclEntry) for one principal on one object.</summary>
    private static void AddAclEntry(global::ImportContext context, BitSet bits, ConfRepACLType aclType, int objectId, int principalId, bool isPermissionRoot)
    {
        context.WriteAcls(new KeyValuePair<int, ICollection<global::AclEntry>>(objectId, new List<global::AclEntry> { CreateAclEntry(bits, principalId) }), aclType, isPermissionRoot);
    }
}

/// <summary>The base of the snapshot archive writer (SnapshotArchiveWriter); no member of it is called.</summary>
internal abstract class ArchiveWriterBase
{
}

/// <summary>
/// The second template catalog of ItemIndex (ItemIndex.Lookup); its templates were lost with it and
/// nothing reads it.
/// </summary>
internal sealed class Lookups
{
}
