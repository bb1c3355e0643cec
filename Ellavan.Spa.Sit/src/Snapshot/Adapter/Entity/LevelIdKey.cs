/*
 * Immutable key pairing a name with a Permission mask, used to key the farm-wide site-collection
 * id generator. Two keys are equal only when the names match by ordinal comparison and the masks
 * are identical. Equal keys always produce the same hash.
 */
using System;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Adapter.Entity
{
    internal class LevelIdKey
    {
        #region Constructors

        public LevelIdKey(string name, Permission grantMask)
        {
            this.name = name;
            this.grantMask = grantMask;
        }

        #endregion

        #region Public properties

        public string Name { get { return this.name; } }
        public Permission GrantMask { get { return this.grantMask; } }

        #endregion

        #region Public methods

        protected bool Equals(LevelIdKey other)
        {
            // Two null names count as equal here; the object overload has already ruled out null
            // and other runtime types before delegating.
            return string.Equals(this.Name, other.Name) && this.GrantMask == other.GrantMask;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact runtime type comparison, so an instance of a subclass never equals a plain
            // LevelIdKey even when name and mask match.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return this.Equals((LevelIdKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the name hash by the prime 397 before the XOR keeps name and mask
                // bits from cancelling. unchecked lets the product wrap instead of throwing in
                // checked builds. A null name contributes 0.
                return ((this.Name != null ? this.Name.GetHashCode() : 0) * 397) ^ this.GrantMask.GetHashCode();
            }
        }
      
        #endregion

        #region Private fields

        private readonly string name;
        private readonly Permission grantMask;

        #endregion
    }
}
