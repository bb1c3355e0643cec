/*
 * Presents a sequence of changes as one flat sequence of ADChangeElem, built lazily by passing
 * each change through ActiveDirectoryEventView.ApplyView and casting every element it yields.
 */
using System.Collections;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class ChangeView : IEnumerable<ADChangeElem>
    {
        private readonly IEnumerable<IChange> _changes;

        public ChangeView(IEnumerable<IChange> changes)
        {
            _changes = changes;
        }

        public IEnumerator<ADChangeElem> GetEnumerator()
        {
            // A new view is made on each enumeration, so each foreach over this object runs the
            // projection again.
            var view = new ActiveDirectoryEventView();
            foreach (var change in _changes)
                foreach (var elem in view.ApplyView(change))
                    yield return (ADChangeElem)elem;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
