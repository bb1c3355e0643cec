/*
 * Maps a SID string to the SID string of its registered alias, or to null when no alias is found.
 * WellKnown and Domain aliases that lack their own SID get one built from the account domain SID,
 * a separator string and the alias RID.
 */
using Ellavan.Common.ActiveDirectory.Security;
using Ellavan.ADA.Common.Security;
using System.Security.Principal;

internal sealed class DomainSidAliasResolver : ISidAliasResolver
{
    private SecurityIdentifier domainSid;
    public DomainSidAliasResolver(SecurityIdentifier domainSid)
    {
        this.domainSid = domainSid;
    }
    public string Resolve(string sid)
    {
        // Null stays the result for unknown SIDs and for alias types other than WellKnown, Domain
        // and Group.
        string result = null;
        SecurityIdentifierAlias alias = SecurityIdentifierAliasManager.GetSecurityIdentifierAlias(sid);
        if ((object)alias != null)
        {
            if (alias.Type == SecurityIdentifierAliasType.WellKnown || alias.Type == SecurityIdentifierAliasType.Domain)
            {
                if (alias.Sid != null)
                {
                    result = alias.Sid.Value;
                }
                else
                {
                    // Real SID value could be resolved using account domain SID.
                    result = domainSid.Value + ResourceStrings.GetString(-655393521) + alias.Rid.ToString();
                }
            }
            else if (alias.Type == SecurityIdentifierAliasType.Group)
            {
                // Group aliases are read straight from their own SID; this branch has no
                // domain-based fallback.
                result = alias.Sid.Value;
            }
        }
        return result;
    }
}
