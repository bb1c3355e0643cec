/*
 * Holds a principal id and an object id as one immutable key with value equality. A separate
 * comparer gives the same equality and hash for use by collections.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection
{
    internal class PrincipalIdObjectIdPair : IEquatable<PrincipalIdObjectIdPair>
    {
        private readonly int _principalId;
        private readonly int _objectId;

        public PrincipalIdObjectIdPair(int principalId, int objectId)
        {
            _principalId = principalId;
            _objectId = objectId;
        }

        public int PrincipalId => _principalId;

        public int ObjectId => _objectId;

        public bool Equals(PrincipalIdObjectIdPair other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return PrincipalId == other.PrincipalId && ObjectId == other.ObjectId;
        }

        public override int GetHashCode()
        {
            // For principal 2 and object 5 the hash is (2 * 397) ^ 5 = 794 ^ 5 = 799.
            return (PrincipalId * 397) ^ ObjectId;
        }
    }

    internal class PrincipalIdObjectIdPairComparer : IEqualityComparer<PrincipalIdObjectIdPair>
    {
        public bool Equals(PrincipalIdObjectIdPair x, PrincipalIdObjectIdPair y)
        {
            // Unlike the pair's own Equals, two nulls count as equal here, while one null against
            // a pair is unequal.
            if ((x == null) && (y == null))
                return true;

            if ((x == null) || (y == null))
                return false;

            if (ReferenceEquals(x, y))
                return true;

            return x.PrincipalId == y.PrincipalId && x.ObjectId == y.ObjectId;
        }

        public int GetHashCode(PrincipalIdObjectIdPair obj)
        {
            return (obj.PrincipalId * 397) ^ obj.ObjectId;
        }
    }
}
