/*
 * Adapts LegacyMembershipManager to IMembershipManager by copying each membership record and
 * giving every distinct group a Guid. The Guids live in a static map shared by all instances and
 * compared with GroupComparer, so the same group gets the same Guid across calls and instances
 * while any instance is alive. Only the Guid-based GetMembership is supported; the other members
 * throw NotSupportedException.
 */
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.Auditing.Services.EllavanLogging;
using System;
using System.Collections.Generic;
using System.Threading;

sealed class CachedMembershipManager : DisposableObject, IMembershipManager
{
    /// <summary>
    /// Group-to-Guid map, filled lazily by GetMembership and cleared when the instance count drops
    /// to zero.
    /// </summary>
    private static Dictionary<IGroup2, System.Guid> m_groups = new Dictionary<IGroup2, System.Guid>(new GroupComparer());

    /// <summary>
    /// Number of live instances, counted with Interlocked so that the clear happens once, on the
    /// last dispose.
    /// </summary>
    private static int m_instanceCount;

    private LegacyMembershipManager m_contains;

    /// <summary>
    /// stateKey is passed unchanged to the legacy manager.
    /// </summary>
    public CachedMembershipManager(string stateKey)
    {
        m_contains = new LegacyMembershipManager(stateKey);
        Interlocked.Increment(ref m_instanceCount);
    }

    /// <summary>
    /// Disposing the last live instance clears the shared static map.
    /// </summary>
    protected override void ReleaseManagedResources()
    {
        if (Interlocked.Decrement(ref m_instanceCount) == 0 && m_groups != null)
            m_groups.Clear();
    }

    public IUserMembership GetMembership(System.Guid userMembershipId)
    {
        System.Collections.Generic.List<IGroupMembership> list = new System.Collections.Generic.List<IGroupMembership>();
        var membership = m_contains.GetMembership(userMembershipId);

        // An unknown membership id yields null rather than an empty record.
        if (membership == null)
            return null;

        foreach (IGroup2 oldGroup in membership.Groups)
        {
            System.Guid g;
            // On a miss, TryGetValue leaves g as Guid.Empty, so the Empty check below is what
            // detects a group seen for the first time.
            m_groups.TryGetValue(oldGroup, out g);

            if (g == System.Guid.Empty)
            {
                g = System.Guid.NewGuid();
                m_groups.Add(oldGroup, g);
            }

            // Each group is copied into a new Group that holds only its name, SID and domain.
            list.Add(new GroupMembership(g, new Group(oldGroup.GroupName, oldGroup.GroupSid, oldGroup.Domain)));
        }

        // The new record keeps the legacy record's collection time, user and membership Guid, and
        // takes the re-keyed group list.
        UserMembershipRecord userMembership = new UserMembershipRecord();
        userMembership.SetCollectionTime(membership.CollectionTime);
        userMembership.SetUser(membership.User);
        userMembership.SetUserMembershipGuid(membership.UserMembershipGuid);
        userMembership.SetGroups(list);
        return userMembership;
    }

    public IUserMembership GetMembership(string userName)
    {
        throw new NotSupportedException();
    }

    public bool IsMemberOf(string groupSid, string userName)
    {
        throw new NotSupportedException();
    }

    public System.Collections.Generic.IList<ServiceRecord> RefreshMembership(System.Collections.Generic.IEnumerable<IChange> changes, string cookie)
    {
        throw new NotSupportedException();
    }

    public void FillChangesMembership(System.Collections.Generic.IEnumerable<IChange> changes)
    {
        throw new NotSupportedException();
    }

    public void ClearMembershipHistory()
    {
        throw new NotSupportedException();
    }
}
