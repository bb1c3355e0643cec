/*
 * Turns an SDDL alias into a SID string for a child domain. Aliases with no fixed SID are mapped
 * to the SID given at construction.
 */
using System.Security.Principal;

using Ellavan.Common.ActiveDirectory.Security;

namespace Ellavan.ADA.Common.Security {
    public class ChildDomainSidAliasResolver : ISidAliasResolver
    {
        private readonly SecurityIdentifier _replaceSidForRootAliases;

        public ChildDomainSidAliasResolver(SecurityIdentifier replaceSidForRootAliases)
        {
            this._replaceSidForRootAliases = replaceSidForRootAliases;
        }

        /// <summary>
        /// Unknown aliases give null, which SddlParser treats as unresolved. Known aliases give
        /// their fixed SID, or the constructor's SID when none is set.
        /// </summary>
        public string Resolve(string alias)
        {
            string result = null;
            SecurityIdentifierAlias sia = SecurityIdentifierAliasManager.GetSecurityIdentifierAlias(alias);
            if (sia != null)
            {
                if (sia.Sid == null)
                {
                    result = this._replaceSidForRootAliases.Value;
                }
                else
                {
                    result = sia.Sid.Value;
                }
            }
            return result;
        }
    }
}
