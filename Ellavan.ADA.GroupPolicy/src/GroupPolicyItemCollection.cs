/*
 * List of group policy items owned by one parent item, which keeps each item's Parent link in step
 * with membership. Adding or inserting points the item at the owner, and removing or clearing
 * resets it to null. All other operations pass straight through to the inner list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicyItemCollection : IList<GroupPolicyItem>
    {
        private GroupPolicyItem parent;
        private List<GroupPolicyItem> list = new List<GroupPolicyItem>();

        #region Constructors

        /// <summary>
        /// Without an owner, Add and Insert set each item's Parent to null.
        /// </summary>
        public GroupPolicyItemCollection()
        { 
        }

        public GroupPolicyItemCollection(GroupPolicyItem parent)
        {
            this.parent = parent;
        }

        #endregion

        #region ICollection<GroupPolicyItem> Members

        public void Add(GroupPolicyItem item)
        {
            // Duplicates are allowed, so the same item can be added twice.
            this.list.Add(item);
            item.Parent = parent;
        }

        public void Clear()
        {
            foreach (GroupPolicyItem item in this.list)
            {
                item.Parent = null;
            }

            this.list.Clear();
        }

        public bool Contains(GroupPolicyItem item)
        {
            return this.list.Contains(item);
        }

        public void CopyTo(GroupPolicyItem[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly { get { return false; } }

        public bool Remove(GroupPolicyItem item)
        {
            // Only the first occurrence is removed, and Parent is reset only when something was
            // actually removed.
            bool changed = this.list.Remove(item);
            if (changed)
            {
                item.Parent = null;
            }
            return changed;
        }

        public int Count
        {
            get { return this.list.Count; }
        }

        #endregion

        #region IEnumerable<GroupPolicyItem> Members

        /// <summary>
        /// The inner list's enumerator is returned, so changing the collection while enumerating
        /// throws.
        /// </summary>
        public System.Collections.Generic.IEnumerator<GroupPolicyItem> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        #endregion

        #region IList<GroupPolicyItem> Members

        public int IndexOf(GroupPolicyItem item)
        {
            return this.list.IndexOf(item);
        }

        public void Insert(int index, GroupPolicyItem item)
        {
            this.list.Insert(index, item);
            item.Parent = this.parent;
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index throws here, before anything has changed.
            this.list[index].Parent = null;
            this.list.RemoveAt(index);
        }

        public GroupPolicyItem this[int index]
        {
            get
            {
                return this.list[index];
            }
            set
            {
                this.list[index] = value;
            }
        }

        #endregion
    }
}
