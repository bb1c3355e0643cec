/*
 * Maps a security identifier within a named domain to a display name.
 */
using System.Security.Principal;

namespace Ellavan.ADA.GroupPolicy
{
    interface ISecurityIdentifierNameResolver
    {
        string DisplayName(SecurityIdentifier sid, string domainName);
    }
}
