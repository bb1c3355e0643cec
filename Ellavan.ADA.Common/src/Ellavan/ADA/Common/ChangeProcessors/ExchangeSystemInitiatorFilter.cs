/*
 * Drops from the change list each entry whose every subject has an initiator made only of
 * asterisks; entries with no subjects stay.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class ExchangeSystemInitiatorFilter : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                ADChangeElem change = (ADChangeElem)changes[i];

                if (change.Subjects.Any())
                {
                    var subjects = change.Subjects;
                    // An empty initiator also counts, because All is true on an empty string.
                    if (subjects.All(a => a.Initiator.All(c => c.Equals('*'))))
                    {
                        changes.Remove(change);
                    }
                }
            }
        }
    }
}
