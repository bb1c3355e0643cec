/*
 * Walks a mailbox enumerator and turns each mailbox into a UnifiedGroup by asking the owning
 * UnifiedGroupSnapshot to look it up by ExternalDirectoryObjectId. Null mailboxes are skipped.
 * Current is whatever that lookup returned, which can be null when the group mailbox is not found.
 */
using System.Collections.Generic;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    public class UnifiedGroupEnumerator : IEnumerator<UnifiedGroup>
    {
        private IEnumerator<Mailbox> _enumerator;
        private UnifiedGroupSnapshot _snapshot;
        private UnifiedGroup _current;

        public UnifiedGroupEnumerator(IEnumerator<Mailbox> enumerator, UnifiedGroupSnapshot snapshot)
        {
            this._enumerator = enumerator;
            this._snapshot = snapshot;
        }

        public UnifiedGroup Current => this._current;

        private void SetCurrent(UnifiedGroup value)
        {
            this._current = value;
        }

        object System.Collections.IEnumerator.Current => this.Current;
        
        public void Dispose()
        {
            this._enumerator?.Dispose();
            this._enumerator = null;
        }

        /// <summary>
        /// Loops until a non-null mailbox is found or the source ends. For example, a source of
        /// null then A returns true once, with A's group, and then false.
        /// </summary>
        public bool MoveNext()
        {
            bool result;
            do
            {
                result = this._enumerator.MoveNext();
                if (result)
                {
                    if (this._enumerator.Current != null)
                    {
                        this.SetCurrent(this._snapshot.FindByIdentity(this._enumerator.Current.Info.ExternalDirectoryObjectId));
                        break;
                    }
                }            
            } while (result);

            return result;
        }

        public void Reset()
        {
            this._enumerator.Reset();
        }
    }
}
