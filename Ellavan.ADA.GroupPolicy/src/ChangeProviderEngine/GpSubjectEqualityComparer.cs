/*
 * Compares two subject lists as unordered collections, matching subjects by initiator and
 * originating server with case ignored. It serves wherever an IList<Subject> needs value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using StringComparer = System.StringComparer;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class GpSubjectEqualityComparer : IEqualityComparer<IList<Subject>>
    {
        public bool Equals(IList<Subject> x, IList<Subject> y)
        {
            // Lists of different lengths are unequal without comparing any elements; a null list
            // throws here.
            if (x.Count != y.Count)
            {
                return false;
            }

            foreach (Subject xEntity in x)
            {
                // Each subject in x needs some match anywhere in y; position does not matter.
                if (y.Any(yEntity => SubjectEquals(xEntity, yEntity)))
                {
                    continue;
                }
                return false;
            }
            return true;
        }

        public int GetHashCode(IList<Subject> obj)
        {
            // XOR does not depend on order and the hashes ignore case, which is consistent with
            // Equals. For one subject the result is 1 ^ hash(Initiator) ^ hash(OriginatingServer).
            int result = obj.Count;
            foreach (Subject entity in obj)
            {
                result = result ^ StringComparer.OrdinalIgnoreCase.GetHashCode(entity.Initiator) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(entity.OriginatingServer);
            }
            return result;
        }

        private bool SubjectEquals(Subject x, Subject y)
        {
            if (x.Initiator.Equals(y.Initiator, StringComparison.OrdinalIgnoreCase))
            {
                return x.OriginatingServer.Equals(y.OriginatingServer, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
    }
}
