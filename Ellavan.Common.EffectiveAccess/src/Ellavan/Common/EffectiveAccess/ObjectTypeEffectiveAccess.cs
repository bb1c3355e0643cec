/*
 * A single result entry holding an object type, a granted access mask and an error code. Code
 * outside the assembly can read these values, but only this assembly can set them. Equality
 * compares the GUID, the level, the mask and the error.
 */
namespace Ellavan.Common.EffectiveAccess
{
    public struct ObjectTypeEffectiveAccess
    {
        private ObjectType objectType;
        private int grantedAccessMask;
        private int error;
        public ObjectType ObjectType
        {
            get { return objectType; }
        }

        public int GrantedAccessMask
        {
            get { return grantedAccessMask; }
        }

        public int Error
        {
            get { return error; }
        }

        /// <summary>
        /// This is a struct, so the setters change only the variable they are called on. Calling
        /// one on a copy has no effect on the stored value, and an indexer such as
        /// Collection&lt;T&gt;'s returns a copy.
        /// </summary>
        internal void SetObjectType(ObjectType objectType)
        {
            this.objectType = objectType;
        }

        internal void SetGrantedAccessMask(int grantedAccessMask)
        {
            this.grantedAccessMask = grantedAccessMask;
        }

        internal void SetError(int error)
        {
            this.error = error;
        }

        #region Equality

        public override bool Equals(object obj)
        {
            return obj is ObjectTypeEffectiveAccess && Equals((ObjectTypeEffectiveAccess)obj);
        }

        public bool Equals(ObjectTypeEffectiveAccess ea)
        {
            // Compares the ObjectType fields one by one instead of relying on the struct's default
            // equality.
            return ea.Error == Error
                   && ea.GrantedAccessMask == GrantedAccessMask
                   && ea.ObjectType.ObjectId == ObjectType.ObjectId
                   && ea.ObjectType.Level == ObjectType.Level;
        }

        public override int GetHashCode()
        {
            // XOR of the four component hashes, so equal entries always yield equal hashes.
            return Error.GetHashCode()
                   ^ GrantedAccessMask.GetHashCode()
                   ^ ObjectType.ObjectId.GetHashCode()
                   ^ ObjectType.Level.GetHashCode();
        }

        #endregion Equality
    }
}
