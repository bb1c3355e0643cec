/*
 * Keeps permissions in a dictionary keyed by PermissionPropertyType.FromPermission, so Add,
 * Contains and Remove find entries through that key rather than by reference. Equality compares
 * two collections entry by entry on their masks, and the hash code is built from the same entries
 * and cached in a field.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepPermissionCollection : IConfRepPermissionCollection
    {
        /// <summary>
        /// Cached result of GetHashCode; 0 means not yet computed, so a collection whose entries
        /// XOR to 0 is recomputed on every call.
        /// </summary>
        private Int32 hashCode;

        private readonly Dictionary<PermissionPropertyType, IConfRepPermission> dictionary = new Dictionary<PermissionPropertyType, IConfRepPermission>();

        public ConfRepPermissionCollection()
        {
        }

        #region IConfRepPermissionCollection Members

        public Guid Id
        {
            get;
            set;
        }

        #endregion

        #region ICollection<IConfRepPermission> Members

        public int Count
        {
            get
            {
                return this.dictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when another permission already maps to the same
        /// key, so a second entry cannot replace the first here.
        /// </summary>
        public void Add(IConfRepPermission item)
        {
            this.dictionary.Add(PermissionPropertyType.FromPermission(item), item);
        }

        public void Clear()
        {
            this.dictionary.Clear();
        }

        public bool Contains(IConfRepPermission item)
        {
            return this.dictionary.ContainsKey(PermissionPropertyType.FromPermission(item));
        }

        /// <summary>
        /// Copies values in dictionary order, which is not guaranteed to be insertion order, and
        /// throws if the array lacks room from arrayIndex onward.
        /// </summary>
        public void CopyTo(IConfRepPermission[] array, int arrayIndex)
        {
            this.dictionary.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(IConfRepPermission item)
        {
            return this.dictionary.Remove(PermissionPropertyType.FromPermission(item));
        }

        #endregion

        #region IEnumerable<IConfRepPermission> Members

        public IEnumerator<IConfRepPermission> GetEnumerator()
        {
            return this.dictionary.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.dictionary.Values.GetEnumerator();
        }

        #endregion

        public override bool Equals(object obj)
        {
            ConfRepPermissionCollection collection = obj as ConfRepPermissionCollection;
            if (collection != null)
                return Equals(collection);

            return false;
        }

        /// <summary>
        /// Counts must match, then each entry of the other collection must have an entry under the
        /// same key here with equal access and deny masks; beyond what the key holds, only those
        /// two masks are compared. Because keys are unique, equal counts plus this one-way lookup
        /// is enough.
        /// </summary>
        public bool Equals(ConfRepPermissionCollection collection)
        {
            if (collection.Count != Count)
                return false;

            foreach (IConfRepPermission permission1 in collection)
            {
                IConfRepPermission permission2;
                if (!this.dictionary.TryGetValue(PermissionPropertyType.FromPermission(permission1), out permission2))
                    return false;
                if (permission2.GrantedAccessMask != permission1.GrantedAccessMask || permission2.GrantedDenyMask != permission1.GrantedDenyMask)
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // XOR makes the result independent of enumeration order; for example, two entries
            // whose access masks are both 5 cancel each other's access-mask contribution.
            if (this.hashCode == 0)
            {
                foreach (IConfRepPermission permission in this)
                {
                    this.hashCode ^= permission.GrantedAccessMask.GetHashCode();
                    this.hashCode ^= permission.GrantedDenyMask.GetHashCode();
                    this.hashCode ^= permission.ObjectGuid.GetHashCode();
                    this.hashCode ^= permission.Type.GetHashCode();
                }
            }
            return this.hashCode;
        }
    }
}
