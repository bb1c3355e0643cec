/*
 * Stores security groups in a file database indexed by object id and rebuilds them as
 * SecurityGroup objects on lookup. Before wrapping, PrincipalVisitor walks the group's principals
 * and VisitPrincipal rewrites each principal's Guid to the id known to the Exchange Online
 * snapshot. For unified groups, it also adds the members that snapshot lists. The append methods
 * lock this instance, so the check and the append inside TryAppend run as one step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ActiveDirectory.Services.Principal;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Collections;

namespace Ellavan.O365.MailboxPermissions.Snapshot;

public class MembershipSnapshot : Snapshot<SecurityGroup>, IMembershipSnapshot
{
    private readonly FileDatabase<Group> database;
    private readonly IExchangeOnlineSnapshot exchangeOnlineSnapshot;

    public MembershipSnapshot(string path, IExchangeOnlineSnapshot snapshot)
    {
        database = MembershipStorageFactory.Create(path);
        exchangeOnlineSnapshot = snapshot;
    }

    internal SecurityGroup CreateSecurityGroup(Group group)
    {
        // The visitor changes the group in place, so the SecurityGroup is built from the already
        // remapped principals.
        PrincipalVisitor.Visit(group, VisitPrincipal);
        return new SecurityGroup(group);
    }

    /// <summary>
    /// Groups first get unified-group members added, then take the group object's Guid if one is
    /// found, and stop there. Other principals try a mailbox match first, then a security principal
    /// match. If neither matches, the Guid is left unchanged.
    /// </summary>
    private void VisitPrincipal(SecurityPrincipal principal, IEnumerable<Group> groups)
    {
        if (principal is Group matchedGroup)
        {
            if (principal.ObjectType != null && principal.ObjectType.EqualsOrdinalIgnoreCase("unifiedgroup"))
            {
                var unifiedGroup = exchangeOnlineSnapshot.UnifiedGroups.FindByIdentity(principal.Guid);
                // FindByIdentity may return null when the group is not in the unified group
                // snapshot.
                if (unifiedGroup?.Group != null)
                {
                    // Added members carry only the member Id as their Guid; they are appended to
                    // whatever Members the group already holds.
                    foreach (var member in unifiedGroup.Group?.Members!)
                    {
                        matchedGroup.Members.Add(new SecurityPrincipal
                        {
                            Guid = member.Id
                        });
                    }
                }
            }
            var mailbox = exchangeOnlineSnapshot.GroupObjects.FindByObjectId(principal.Guid);
            if (mailbox != null)
            {
                principal.Guid = mailbox.Guid;
            }
            return;
        }
        var @object = exchangeOnlineSnapshot.Mailboxes.FindByObjectId(principal.Guid);
        if (@object != null)
        {
            principal.Guid = @object.Guid;
            return;
        }
        if (exchangeOnlineSnapshot.SecurityPrincipals.FindByObjectId(principal.Guid, out var securityPrincipal))
        {
            principal.Guid = securityPrincipal.ExchangeObjectId;
        }
    }

    public bool Contains(Guid identity)
    {
        // Keys are Guid.ToString() in the default hyphenated form, so stored object ids must use
        // that same text form to be found.
        return database.Schema.GetIndex("objectid").ItemsCount(identity.ToString()) > 0;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void Append(SecurityGroup item)
    {
        database.Append(item.Info);
    }

    /// <summary>
    /// Append is also synchronized, but the monitor is reentrant on the same thread, so calling it
    /// while holding the lock does not block.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override bool TryAppend(SecurityGroup item)
    {
        if (Contains(item.Info.Guid))
        {
            return false;
        }
        Append(item);
        return true;
    }

    public void Dispose()
    {
        database.Dispose();
    }

    public SecurityGroup FindByGuid(Guid identity)
    {
        SecurityGroup securityGroup = null;
        if (database.Schema.GetIndex("objectid").TryGetFirst(identity.ToString(), out var data))
        {
            securityGroup = CreateSecurityGroup(data);
        }
        return securityGroup;
    }

    /// <summary>
    /// The caller's ObjectType, Sid, DistinguishedName and Name replace the stored values before
    /// building. As a result, the unified-group check in VisitPrincipal uses the caller's
    /// ObjectType.
    /// </summary>
    public SecurityGroup Find(Group group)
    {
        var guid = group.Guid;
        if (database.Schema.GetIndex("objectid").TryGetFirst(guid.ToString(), out var data))
        {
            data.ObjectType = group.ObjectType;
            data.Sid = group.Sid;
            data.DistinguishedName = group.DistinguishedName;
            data.Name = group.Name;
            return CreateSecurityGroup(data);
        }
        return null;
    }

    /// <summary>
    /// The enumerator gets this instance along with the raw database enumerator.
    /// </summary>
    public override IEnumerator<SecurityGroup> GetEnumerator()
    {
        return new SecurityGroupEnumerator(database.GetEnumerator(), this);
    }
}
