// Written from its callers (PrincipalInfo, GroupMembersLookup): the enum was lost from this
// assembly. Unknown is the default, since a principal's scope is worked out only while unset.
namespace Ellavan.Common.SitLib.GroupMembers
{
    /// <summary>
    /// Scope of a group: local to the server, or one of the three Active Directory scopes.
    /// </summary>
    public enum GroupType
    {
        Unknown = 0,
        ServerLocal,
        DomainLocal,
        Global,
        Universal,
    }
}
