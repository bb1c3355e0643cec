using System;

namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// Value key for dictionaries: two instances are equal when both ObjectId and Type match.
    /// </summary>
    public struct PermissionPropertyType : IEquatable<PermissionPropertyType>
    {
        #region Fields

        private readonly Guid id;
        private readonly ConfRepPropertyType type;

        #endregion

        #region Constructors

        public PermissionPropertyType(System.Guid id, ConfRepPropertyType type)
        {
            this.id = id;
            this.type = type;
        }

        #endregion

        #region Public methods

        public System.Guid ObjectId
        {
            get
            {
                return this.id;
            }
        }

        public ConfRepPropertyType Type
        {
            get
            {
                return this.type;
            }
        }

        #endregion Public methods

        #region IEquatable<PermissionPropertyType> members

        /// <summary>
        /// IMPORTANT: The implementation of Equals must stay in sync with GetHashCode() implementation
        /// Equal objects must have matching hash code value in order for dictionaries to behave correctly
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PermissionPropertyType)
                return this.Equals((PermissionPropertyType)obj);
            return false;
        }

        /// <summary>
        /// The Guid is compared first, and Type only when the Guids match.
        /// </summary>
        public bool Equals(PermissionPropertyType ppt)
        {
            if (this.ObjectId == ppt.ObjectId)
                return this.Type == ppt.Type;
            return false;
        }

        /// <summary>
        /// IMPORTANT: The implementation of GetHashCode must stay in sync with Equals implementation
        /// Equal objects must have matching hash code value in order for dictionaries to behave correctly
        /// </summary>
        public override int GetHashCode()
        {
            // Combines both fields with XOR, matching the two fields Equals compares.
            return this.ObjectId.GetHashCode() ^ this.Type.GetHashCode();
        }

        #endregion IEquatable<PermissionPropertyType> members

        #region Static constructors

        /// <summary>
        /// permission must not be null. Only its ObjectGuid and Type are kept.
        /// </summary>
        public static PermissionPropertyType FromPermission(IConfRepPermission permission)
        {
            return new PermissionPropertyType(permission.ObjectGuid, permission.Type);
        }

        #endregion Static constructors
    }
}
