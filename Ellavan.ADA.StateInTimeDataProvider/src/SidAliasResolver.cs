/*
 * Maps a SID string to the SID of its registered alias, or to null when no alias is found. Any
 * alias type is accepted.
 */
using Ellavan.ADA.Common.Security;
using Ellavan.Common.ActiveDirectory.Security;
using System.Security.Principal;

internal sealed class SidAliasResolver : ISidAliasResolver
{
    private SecurityIdentifier fallbackSid;
    public SidAliasResolver(SecurityIdentifier fallbackSid)
    {
        this.fallbackSid = fallbackSid;
    }
    public string Resolve(string sid)
    {
        string result = null;
        SecurityIdentifierAlias alias = SecurityIdentifierAliasManager.GetSecurityIdentifierAlias(sid);
        if ((object)alias != null)
        {
            if (alias.Sid == null)
            {
                // Any alias without its own SID maps to this one fallback value, and no RID is
                // appended.
                result = fallbackSid.Value;
            }
            else
            {
                result = alias.Sid.Value;
            }
        }
        return result;
    }
}
