/*
 * Removes subjects whose initiator is on the domain's user omit list, then prunes whatever is left
 * empty. For Modified changes the subjects of each detail are filtered, a detail is dropped once
 * all its subjects were omitted, and the change is dropped once no details remain. Other change
 * types filter their own subjects and are dropped when none remain. Details and changes that had
 * no subjects to begin with are kept.
 */
using System.Linq;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class OmitUserProcessor : IChangesProcessor
    {
        private string m_domainName = "";

        public OmitUserProcessor(string domain)
        {
            m_domainName = domain;
        }

        public void ProcessChanges(System.Collections.Generic.IList<IChange> changes)
        {
            IOmitContainer container = new ListContainersLoader(this.m_domainName).UiOmitActiveDirectoryUserContainer();

            // A null omit list means no filtering at all.
            if (container == null)
            {
                return;
            }

            for (int i = changes.Count - 1; i >= 0; i--)
            {
                ADChangeElem change = (ADChangeElem)(changes[i]);

                if (change.ctChangeType == ChangeType.Modified)
                {
                    for (int j = change.arrDetails.Count - 1; j >= 0; j--)
                    {
                        ADChangeDetails details = (ADChangeDetails)change.arrDetails[j];

                        if (details.Subjects.Any())
                        {
                            for (int k = details.Subjects.Count - 1; k >= 0; k--)
                            {
                                if (container.Contains(details.Subjects[k].Initiator))
                                {
                                    details.Subjects.RemoveAt(k);
                                }
                            }
                            if (!details.Subjects.Any())
                            {
                                change.arrDetails.RemoveAt(j);
                            }
                        }
                    }

                    // Example: a detail with subjects A and B where A is omitted keeps B and
                    // stays; with both omitted, the detail is removed.
                    if (change.arrDetails.Count == 0)
                    {
                        changes.RemoveAt(i);
                    }
                }
                else if (change.Subjects.Any())
                {
                    for (int j = change.Subjects.Count - 1; j >= 0; j--)
                    {
                        if (container.Contains(change.Subjects[j].Initiator))
                        {
                            change.Subjects.RemoveAt(j);
                        }
                    }

                    if (!change.Subjects.Any())
                    {
                        changes.RemoveAt(i);
                    }
                }
            }
        }
    }
}
