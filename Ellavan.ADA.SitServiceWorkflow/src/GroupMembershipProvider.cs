/*
 * Loads a group's membership from an inner provider, adds child members found in snapshot storage,
 * and then does the same for its child groups. The storage key is the last sub-authority of the
 * group's SID. Each stored object becomes a member unless its type or distinguished name is in an
 * omit list. Expanded groups are recorded in a set that lasts as long as the instance, so a child
 * group already expanded, in this call or an earlier one, is skipped.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow;
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class GroupMembershipProvider : ILightweightMembershipProvider<Guid>, IDisposable
{
    private readonly IObjectPropertiesReadOnlyStorage<int> _storage;
    private readonly ILightweightMembershipProvider<Guid> _inner;
    private readonly IMemberCreator _createMember;
    private readonly bool _isExpand;
    private readonly IOmitContainer _omitPaths;
    private readonly IOmitContainer _omitTypes;
    private readonly HashSet<Guid> _quasiVisitedGroups = new HashSet<Guid>();

    public GroupMembershipProvider(IObjectPropertiesReadOnlyStorage<int> storage, ILightweightMembershipProvider<Guid> inner,
        IMemberCreator createMember, IOmitListProvider omitListProvider, bool isExpand = true)
    {
        _storage = storage;
        _inner = inner;
        _createMember = createMember;
        _isExpand = isExpand;
        _omitTypes = omitListProvider.GetObjectContainer();
        _omitPaths = omitListProvider.GetPathContainer();
    }

    public BasicGroup LoadGroup(Guid groupObjectGuid)
    {
        var result = _inner.GetMembership(groupObjectGuid);
        FillChildMembersRecursively(result);

        return result;
    }

    /// <summary>
    /// The DN argument is ignored; the lookup uses only the GUID.
    /// </summary>
    public BasicGroup GetMembership(Guid objectGuid, string objectDn = null)
    {
        return LoadGroup(objectGuid);
    }

    private void FillChildMembersRecursively(BasicGroup group)
    {
        // A SID that cannot be parsed gives 0, so storage is then queried with key 0 and no
        // exception reaches the caller.
        var snapshotSidInversed = GetLastSnapshotSidInversed(group.SidInversedBytes);
        foreach (var snapshotObjectContext in _storage.GetObjectProperties(snapshotSidInversed))
        {
            string snapshotObjectType = null;
            var objectType = snapshotObjectContext.GetPropertyValue(Constants.AD.ObjectType);
            if (!string.IsNullOrEmpty(objectType))
                snapshotObjectType = TypeManager.GetObjectType(objectType);

            // An object with no type, or one that TypeManager maps to an empty type, is never
            // dropped by the type filter.
            if (string.IsNullOrEmpty(snapshotObjectType) || !_omitTypes.Contains(snapshotObjectType))
            {
                var snapshotObjectPath = snapshotObjectContext.GetPropertyValue(Constants.AD.ObjectDN);
                if (string.IsNullOrEmpty(snapshotObjectPath) || !_omitPaths.Contains(snapshotObjectPath))
                {
                    var member = _createMember.Create(snapshotObjectContext);
                    group.ChildMembers.Add(member);
                }
            }
        }

        if (_isExpand)
        {
            // The group is marked before its children are visited, so a nesting cycle that leads
            // back to it stops here instead of recursing without end.
            _quasiVisitedGroups.Add(group.ObjectGuid);
            foreach (var childGroup in group.ChildGroups)
                if (!_quasiVisitedGroups.Contains(childGroup.ObjectGuid))
                    FillChildMembersRecursively(childGroup);
        }
    }

    private static int GetLastSnapshotSidInversed(string sidInversedXmlData)
    {
        var result = 0;

        try
        {
            var sid = new System.Security.Principal.SecurityIdentifier(SidHelper.GetSnapshotSidBytes(sidInversedXmlData), 0).Value;
            // Example: for a SID string ending in -1105, the text after the last dash is "1105",
            // which converts to 1105.
            var lastIndex = sid.LastIndexOf("-", StringComparison.OrdinalIgnoreCase);
            result = Convert.ToInt32(sid.Substring(lastIndex + 1));
        }
        catch (Exception e)
        {
            Trace.TraceError("LightweightMembershipProvider.GetLastSnapshotSidInversed: " + e.ToString());
        }

        return result;
    }

    public void Dispose()
    {
    }
}
