using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    /// <summary>
    /// Missing from the tree; written from the snapshot classes that derive from it: the shared
    /// base of the snapshot stores. Each store gives its own enumeration and overrides the lookups
    /// and appends it supports; the rest are refused.
    /// </summary>
    public abstract class Snapshot<T> : IEnumerable<T>
    {
        public abstract IEnumerator<T> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public virtual void Append(T item)
        {
            throw new NotSupportedException();
        }

        public virtual T FindByIdentity(string identity)
        {
            throw new NotSupportedException();
        }

        public virtual bool Contains(string identity)
        {
            return this.FindByIdentity(identity) != null;
        }

        /// <summary>
        /// Stores that know no identity of their items append every item.
        /// </summary>
        public virtual bool TryAppend(T item)
        {
            this.Append(item);
            return true;
        }

        public void AppendRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                this.Append(item);
            }
        }
    }
}
