/*
 * Removes changes and details that carry no subjects, but only when the domain's user omit list
 * contains the entry "system". Modified changes are thinned detail by detail and dropped once no
 * details remain. Other change types are judged by their own subjects.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    /// <summary>
    /// Filters out system changes. System change = change with no initiator specified.
    /// </summary>
    public class OmitSystemProcessor : IChangesProcessor
    {
        private readonly string _domain;

        public OmitSystemProcessor(string domain)
        {
            _domain = domain;
        }

        public void ProcessChanges(IList<IChange> changes)
        {
            var container = new ListContainersLoader(_domain).UiOmitActiveDirectoryUserContainer();
            
            if (!container.Contains("system"))
            {
                return;
            }

            // Both loops run backwards so that RemoveAt does not shift entries that are still to
            // be visited.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                var change = (ADChangeElem)changes[i];

                if (change.ctChangeType == ChangeType.Modified)
                {
                    for (int j = change.arrDetails.Count - 1; j >= 0; j--)
                    {
                        var detail = (ADChangeDetails) change.arrDetails[j];
                        if (CheckForSystem(detail))
                        {
                            change.arrDetails.RemoveAt(j);
                        }
                    }
                    // A Modified change is removed whole when all of its details lacked subjects,
                    // and also when it had no details to begin with.
                    if (change.arrDetails.Count == 0)
                    {
                        changes.RemoveAt(i);
                    }
                }
                else
                {
                    if (CheckForSystem(change))
                    {
                        changes.RemoveAt(i);
                    }
                }
            }
        }

        private bool CheckForSystem(ADChangeDetails detail)
        {
            return !detail.Subjects.Any();
        }

        private bool CheckForSystem(ADChangeElem change)
        {
            return !change.Subjects.Any();
        }
    }
}
