/*
 * Turns a Team from a Teams snapshot into a node tree: a row of team columns, then children for
 * guest, member and messaging settings, and, when present, member and owner lists. Team and member
 * rows come from NodeHelper.CreateNodeFromValues, fed value arrays whose positions must line up
 * with the static column mappings and names. The team's mail address is not on the Team itself; it
 * is looked up among the snapshot's groups by object ID.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;
using Ellavan.O365.AzureAd.Snapshot;

sealed class TeamNodeBuilder
{
    /// <summary>
    /// The attribute arrays built below are positional, so their order must match these column
    /// names and mappings.
    /// </summary>
    private static readonly string[] teamColumnNames;
    private static readonly ColumnMapping[] teamColumns;
    private static readonly string[] memberColumnNames;
    private static readonly ColumnMapping[] memberColumns;

    internal IACNode CreateTeamNode(Team team, TeamsSnapshot snapshot)
    {
        // Slot 4 starts as null and is filled with the mail address once the group lookup has run.
        var attributes = new object[]
        {
            team.ObjectId,
            team.DisplayName,
            team.Description,
            team.Visibility,
            null
        };

        // The group is found by searching the snapshot's groups for the team's object ID.
        var request = new SearchRequest();
        var criteria = new SearchCriteria()
        {
            SearchedAttribute = SearchedAttribute.ObjectId
        };
        criteria.Value.SetValue(team.ObjectId);
        request.Criteria.Add(criteria);
        var group = snapshot.Groups.FindOne(request);
        // A team with no matching group, or a group with no mail, gets an empty string rather than
        // null.
        attributes[4] = group?.Mail ?? string.Empty;

        var node = NodeHelper.CreateNodeFromValues(attributes, teamColumns, teamColumnNames);

        // This node carries the guest settings, not member counts.
        var memberCounters = ACNodeFactory.CreateNode(KnownActions.GuestSettings);
        memberCounters.SetAttribute(KnownAttributes.AllowCreateUpdateChannels, team.GuestSettings.AllowCreateUpdateChannels);
        memberCounters.SetAttribute(KnownAttributes.AllowDeleteChannels, team.GuestSettings.AllowDeleteChannels);

        node.AddChild(memberCounters);

        // This node carries the member settings.
        var counters = ACNodeFactory.CreateNode(KnownActions.MemberSettings);
        counters.SetAttribute(KnownAttributes.AllowCreateUpdateChannels, team.MemberSettings.AllowCreateUpdateChannels);
        counters.SetAttribute(KnownAttributes.AllowDeleteChannels, team.MemberSettings.AllowDeleteChannels);
        counters.SetAttribute(KnownAttributes.AllowAddRemoveApps, team.MemberSettings.AllowAddRemoveApps);
        counters.SetAttribute(KnownAttributes.AllowCreatePrivateChannels, team.MemberSettings.AllowCreatePrivateChannels);
        counters.SetAttribute(KnownAttributes.AllowCreateUpdateRemoveConnectors, team.MemberSettings.AllowCreateUpdateRemoveConnectors);
        counters.SetAttribute(KnownAttributes.AllowCreateUpdateRemoveTabs, team.MemberSettings.AllowCreateUpdateRemoveTabs);
        node.AddChild(counters);

        var messageCounters = ACNodeFactory.CreateNode(KnownActions.MessagingSettings);
        messageCounters.SetAttribute(KnownAttributes.AllowUserEditMessages, team.MessagingSettings.AllowUserEditMessages);
        messageCounters.SetAttribute(KnownAttributes.AllowUserDeleteMessages, team.MessagingSettings.AllowUserDeleteMessages);
        messageCounters.SetAttribute(KnownAttributes.AllowOwnerDeleteMessages, team.MessagingSettings.AllowOwnerDeleteMessages);
        messageCounters.SetAttribute(KnownAttributes.AllowTeamMentions, team.MessagingSettings.AllowTeamMentions);
        messageCounters.SetAttribute(KnownAttributes.AllowChannelMentions, team.MessagingSettings.AllowChannelMentions);
        node.AddChild(messageCounters);

        // Members and Owners children are added only when their lists have items, so a team with
        // none has no such child.
        if (ListValidator.HasItems(team.Members))
            node.AddChild(CreateMembersChildNode(KnownActions.Members, team.Members));

        if (ListValidator.HasItems(team.Owners))
            node.AddChild(CreateMembersChildNode(KnownActions.Owners, team.Owners, true));

        return node;
    }

    /// <summary>
    /// With owners set, every member node gets the owner role instead of its own user type.
    /// </summary>
    static IACNode CreateMembersChildNode(string name, IEnumerable<ConversationMember> members, bool owners = false)
    {
        var result = ACNodeFactory.CreateNode(name);

        foreach (var member in members)
        {
            result.AddChild(CreateMemberNode(member, owners));
        }

        return result;
    }

    static IACNode CreateMemberNode(ConversationMember member, bool owners)
    {
        // The second slot is always Guid.Empty and the fifth always an empty string;
        // OnPremisesSyncEnabled is stored as 1 for true and 0 for false.
        var attributes = new object[]
        {
            member.ObjectId,
            Guid.Empty,
            member.DisplayName,
            member.Email,
            string.Empty,
            owners ? new[] { ConversationMember.RoleOwner } : new[] { member.UserType },
            member.UPN,
            member.JobTitle,
            Convert.ToInt32(member.OnPremisesSyncEnabled)
        };

        return NodeHelper.CreateNodeFromValues(attributes, memberColumns, memberColumnNames);
    }
}
