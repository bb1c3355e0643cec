/*
 * Resolves a SID's string form to an NT4-style account name for the given domain through the
 * shared SidResolver singleton, and returns the name it outputs whatever the resolve flag says.
 */
using System.Security.Principal;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices;

namespace Ellavan.ADA.GroupPolicy
{
    internal class SecurityIdentifierNameResolver : ISecurityIdentifierNameResolver
    {
        public string DisplayName(SecurityIdentifier sid, string domain)
        {
            SidResolver sidResolver = Singleton<SidResolver>.Instance;
            string sid2 = sid.Value;
            bool resolved = sidResolver.TryResolveSIDToNT4(sid2, domain, out var userName);
            return userName;
        }
    }
}
