/*
 * Pairs a computer's name or address with its unique id. Equality and hashing use only the id,
 * compared without regard to case, so two names with the same id count as one computer.
 */
using System;
using System.Collections.Generic;

namespace UAVRServer.ManagedObjectManagement
{
    public class ComputerIdentity
    {
        private string originalName;
        private string uniqId;

        public ComputerIdentity(string originalName, string uniqId)
        {
            OriginalName = originalName;
            UniqId = uniqId;
        }

        /// <summary>
        /// Valid only when both the id and the original name are non-empty.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(this.UniqId))
                    return false;

                return !string.IsNullOrEmpty(this.OriginalName);
            }
        }

        public string OriginalName { get => originalName; private set => originalName = value; }
        public string UniqId { get => uniqId; private set => uniqId = value; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            ComputerIdentity aux = obj as ComputerIdentity;

            if (aux == null)
                return false;

            // OriginalName is ignored here, and ids that differ only in case are equal.
            return (StringComparer.InvariantCultureIgnoreCase.Compare(this.UniqId, aux.UniqId) == 0);
        }

        public override int GetHashCode()
        {
            // Needs a non-null UniqId, since StringComparer.GetHashCode rejects null.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.UniqId);
        }

        public class ComputerIdentityEqualityComparer : IEqualityComparer<ComputerIdentity>
        {

            public bool Equals(ComputerIdentity x, ComputerIdentity y)
            {
                // A null on either side, even on both, is never equal.
                if ((x == null) || (y == null))
                    return false;

                return x.Equals(y);
            }

            public int GetHashCode(ComputerIdentity obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
