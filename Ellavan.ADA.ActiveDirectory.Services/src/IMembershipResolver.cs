/*
 * Declares name-path kinds and a contract for checking a group and resolving its member
 * principals.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public enum ADsPaths
    {
        Unknown,
        CanonicalName,
        DistinguishedName,
    }

    public interface IMembershipResolver
    {
        bool CheckGroup(Group group);
        IEnumerable<SecurityPrincipal> Resolve(Group group);
    }
}
