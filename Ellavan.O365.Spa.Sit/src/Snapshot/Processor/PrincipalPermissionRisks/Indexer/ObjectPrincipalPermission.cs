/*
 * Identifies one permission level granted to one principal on one object, compared by all three
 * ids. It implements both IEquatable for typed comparison and the non-generic IEqualityComparer.
 * The typed Equals and GetHashCode use the same three fields, so equal instances hash alike in
 * hash-based collections.
 */
using System;
using System.Collections;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer
{
    internal class ObjectPrincipalPermission : IEqualityComparer, IEquatable<ObjectPrincipalPermission>
    {
        private readonly int permissionLevelId;
        private readonly int principalId;
        private readonly int spoObjectId;

        public ObjectPrincipalPermission(int permissionLevelId, int principalId, int spoObjectId)
        {
            this.permissionLevelId = permissionLevelId;
            this.principalId = principalId;
            this.spoObjectId = spoObjectId;
        }

        public int LevelId => permissionLevelId;
        public int PrincipalId => principalId;
        public int SpoObjectId => spoObjectId;

        public bool Equals(ObjectPrincipalPermission other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two instances are equal only when the level, principal and object ids all match;
            // null is never equal to an instance.
            return LevelId == other.LevelId &&
                   PrincipalId == other.PrincipalId &&
                   SpoObjectId == other.SpoObjectId;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply wrap on overflow instead of throwing. For example, level
            // 1, principal 2 and object 3 give 1*397=397, 397^2=399, 399*397=158403 and
            // 158403^3=158400.
            unchecked
            {
                var hashCode = LevelId;
                hashCode = (hashCode * 397) ^ PrincipalId;
                hashCode = (hashCode * 397) ^ SpoObjectId;
                return hashCode;
            }
        }

        /// <summary>
        /// Returns false when either argument is null or not an ObjectPrincipalPermission.
        /// Otherwise it compares the same three ids as the typed Equals.
        /// </summary>
        public new bool Equals(object x, object y)
        {
            if (!(x is ObjectPrincipalPermission firstObjectPrincipalPermission))
            {
                return false;
            }

            if (!(y is ObjectPrincipalPermission secondObjectPrincipalPermission))
            {
                return false;
            }

            if (ReferenceEquals(firstObjectPrincipalPermission, secondObjectPrincipalPermission))
            {
                return true;
            }

            return firstObjectPrincipalPermission.SpoObjectId == secondObjectPrincipalPermission.SpoObjectId &&
                   firstObjectPrincipalPermission.LevelId == secondObjectPrincipalPermission.LevelId &&
                   firstObjectPrincipalPermission.PrincipalId == secondObjectPrincipalPermission.PrincipalId;
        }

        public int GetHashCode(object obj)
        {
            return GetHashCode();
        }
    }
}
