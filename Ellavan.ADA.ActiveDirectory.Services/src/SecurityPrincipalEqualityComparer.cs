/*
 * Treats principals as equal exactly when their Guid values match, ignoring all other fields, so
 * hashed collections keep one entry per Guid.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public class SecurityPrincipalEqualityComparer : IEqualityComparer<SecurityPrincipal>
    {
        public bool Equals(SecurityPrincipal x,SecurityPrincipal y)
        {
            return x.Guid.Equals(y.Guid);
        }

        public int GetHashCode(SecurityPrincipal obj)
        {
            return obj.Guid.GetHashCode();
        }
    }
}
