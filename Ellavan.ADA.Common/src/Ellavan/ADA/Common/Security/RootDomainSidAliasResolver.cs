/*
 * Turns an SDDL alias into a SID string for a root domain. Well-known aliases use their fixed SID,
 * and domain or forest aliases without one are built from the domain SID.
 */
using System.Security.Principal;

using Ellavan.Common.ActiveDirectory.Security;

namespace Ellavan.ADA.Common.Security {
    public class RootDomainSidAliasResolver : ISidAliasResolver
    {
        private readonly SecurityIdentifier domainSid;

        public RootDomainSidAliasResolver(SecurityIdentifier domainSid)
        {
            this.domainSid = domainSid;
        }

        public string Resolve(string alias)
        {
            string result = null;
            var sia = SecurityIdentifierAliasManager.GetSecurityIdentifierAlias(alias);
            if (sia != null)
            {
                if (sia.Type == SecurityIdentifierAliasType.Domain || sia.Type == SecurityIdentifierAliasType.Forest)
                {
                    if (sia.Sid != null)
                    {
                        result = sia.Sid.Value;
                    }
                    else
                    {
                        // The domain SID is joined to the alias RID, for example
                        // "S-1-5-21-10-20-30" and RID 1000 give "S-1-5-21-10-20-30-1000".
                        result = this.domainSid.Value + "-" + sia.Rid.ToString();
                    }
                }
                else if (sia.Type == SecurityIdentifierAliasType.WellKnown)
                {
                    result = sia.Sid.Value;
                }
            }
            return result;
        }
    }
}
