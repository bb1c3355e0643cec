/*
 * Exposes a list of GPChangeElem as an IList of IChange so that generic change handling can work
 * on policy changes, and counts them by change type. Items coming in through the interface are
 * cast with as, so anything that is not a GPChangeElem is stored or searched for as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Data;

namespace Ellavan.ADA.GroupPolicy
{
    [Serializable]
    public class GPChanges : IList<IChange>
    {
        public List<GPChangeElem> changes;

        public GPChanges()
        {
            changes = new List<GPChangeElem>();
        }

        /// <summary>
        /// Only Create, Modify and Delete are counted; elements with any other change type add to
        /// none of the totals.
        /// </summary>
        public ChangesSummary GetChangesSummary()
        {
            ChangesSummary summary = new ChangesSummary();

            foreach (var gpElem in changes)
            {
                if (gpElem.ctChangeType == ChangeType.Create)
                {
                    summary.Added++;
                }
                else if (gpElem.ctChangeType == ChangeType.Modify)
                {
                    summary.Modified++;
                }
                else if (gpElem.ctChangeType == ChangeType.Delete)
                {
                    summary.Removed++;
                }
            }

            return summary;
        }


        #region IList<IChange> Members

        public IEnumerator<IChange> GetEnumerator()
        {
            // Wraps the typed list enumerator so callers see each element as IChange.
            return new CollectionEnumerator<IChange>(changes.GetEnumerator());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return changes.GetEnumerator();
        }

        public int IndexOf(IChange item)
        {
            return changes.IndexOf(item as GPChangeElem);
        }

        /// <summary>
        /// The index must lie from 0 to Count, as List.Insert requires.
        /// </summary>
        public void Insert(int index, IChange item)
        {
            changes.Insert(index, item as GPChangeElem);
        }

        public void RemoveAt(int index)
        {
            changes.RemoveAt(index);
        }

        public IChange this[int index]
        {
            get
            {
                return changes[index];
            }
            set
            {
                changes[index] = value as GPChangeElem;
            }
        }

        #endregion

        #region ICollection<IChange> Members

        public void Add(IChange item)
        {
            changes.Add(item as GPChangeElem);
        }

        public void Clear()
        {
            changes.Clear();
        }

        public bool Contains(IChange item)
        {
            return changes.Contains(item as GPChangeElem);
        }

        /// <summary>
        /// Copies in list order starting at arrayIndex with no up-front check, so an array that is
        /// too short throws partway through, after the earlier slots are filled.
        /// </summary>
        public void CopyTo(IChange[] array, int arrayIndex)
        {
            foreach (var change in changes)
            {
                array[arrayIndex] = change;
                arrayIndex++;
            }
        }

        public int Count
        {
            get { return changes.Count; }
        }

        public bool IsReadOnly
        {
            // A List is never read-only, so this reports false.
            get { return ((ICollection<GPChangeElem>)changes).IsReadOnly; }
        }

        public bool Remove(IChange item)
        {
            // Removes only the first matching element and returns false when none matches.
            return changes.Remove(item as GPChangeElem);
        }

        #endregion
    }
}
