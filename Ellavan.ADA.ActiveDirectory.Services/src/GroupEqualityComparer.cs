/*
 * Compares groups as plain security principals, handing both Equals and GetHashCode to one
 * SecurityPrincipalEqualityComparer so that the two stay in step.
 */
namespace Ellavan.ADA.ActiveDirectory.Services
{
    using System.Collections.Generic;

    public class GroupEqualityComparer : IEqualityComparer<Group>
    {
        private readonly SecurityPrincipalEqualityComparer _securityPrincipalDelegate = new SecurityPrincipalEqualityComparer();
        public bool Equals(Group x, Group y)
        {
            return _securityPrincipalDelegate.Equals(x, y);
        }

        public int GetHashCode(Group obj)
        {
            return _securityPrincipalDelegate.GetHashCode(obj);
        }
    } // end of Ellavan.ADA.ActiveDirectory.Services
}
