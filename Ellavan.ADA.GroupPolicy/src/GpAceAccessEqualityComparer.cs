/*
 * Treats two access entries as equal when their identifier, combined access and ACE count all
 * match and every ACE of x has a counterpart in y under KnownAceEqualityComparer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Compares access rights and its permissions to determine equality of <see cref="GpAceAccess"/>.
    /// </summary>
    internal class GpAceAccessEqualityComparer : IEqualityComparer<GpAceAccess>
    {
        private static readonly KnownAceEqualityComparer knownAceEqualityComparer = new KnownAceEqualityComparer();

        public bool Equals(GpAceAccess x, GpAceAccess y)
        {
            if (!x.Identifier.Equals(y.Identifier))
                return false;
            if (x.Access != y.Access)
                return false;

            if (x.Acies.Count() != y.Acies.Count())
                return false;

            return x.Acies.All(xAcl => y.Acies.Any(yAcl => knownAceEqualityComparer.Equals(xAcl, yAcl)));
        }

        public int GetHashCode(GpAceAccess obj)
        {
            // Hashes only the identifier, which Equals requires to match, so entries that compare
            // equal always share a hash.
            return obj.Identifier.GetHashCode();
        }
    }
}
