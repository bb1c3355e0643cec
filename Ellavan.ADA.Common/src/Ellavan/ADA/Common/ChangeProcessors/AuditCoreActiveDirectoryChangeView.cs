/*
 * Rewrites a list of change elements in place so that each element with more than one constructed
 * subject is replaced by per-subject elements. Subjects are first deduplicated; removals are split
 * detail by detail, other changes are copied whole once per subject. The list is walked from the
 * end while new elements are appended, so appended ones are never revisited and RemoveAt(i) leaves
 * unvisited indices intact.
 */
using System.Collections.Generic;

using Ellavan.ADA.AuditDataModel;

using global::Constants;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class AuditCoreActiveDirectoryChangeView : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            ADChangeElem parentElem = null;
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                ADChangeElem rootElem = changes[i] as ADChangeElem;

                {
                    parentElem = rootElem;
                    ProcessUniqueSubjectsChanges(parentElem);

                    // Multiple subjects => separate change
                    if (parentElem.ConstructedSubjects.Count > 1)
                    {
                        if (parentElem.ctChangeType == ChangeType.Removed)
                        {
                            // Each multi-subject detail yields one element per subject through the
                            // overload of CreateElemDetailAndAddToElem that takes a subject, then
                            // is dropped from the parent; single-subject details stay.
                            for (int j = parentElem.arrDetails.Count - 1; j >= 0; j--)
                            {
                                ADChangeDetails details = parentElem.arrDetails[j] as ADChangeDetails;

                                if (details.Subjects.Count > 1)
                                {
                                    for (int k = 0; k < details.Subjects.Count; k++)
                                    {
                                        ADChangeElem newElem = ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, details
                                                                                     , details.Subjects[k]);
                                        changes.Add(newElem);
                                    }

                                    parentElem.arrDetails.RemoveAt(j);
                                }
                            }

                            // If every detail was split off, the emptied parent leaves the list.
                            if (parentElem.arrDetails.Count == 0)
                            {
                                changes.RemoveAt(i);
                            }
                        }
                        else // Not Removed
                        {
                            for (int j = 0; j < parentElem.ConstructedSubjects.Count; j++)
                            {
                                ADChangeElem newElem = ChangeViewHelper.CreateElemWithEmptySubject(parentElem);
                                {
                                    foreach (ADChangeDetails details in parentElem.arrDetails)
                                    {
                                        // Each copy gets its own ADChangeDetails built from every
                                        // detail of the parent.
                                        newElem.arrDetails.Add(new ADChangeDetails(details));
                                    }

                                    newElem.Subjects.Add(parentElem.Subjects[j]);

                                    changes.Add(newElem);
                                }
                            }

                            // The parent is replaced entirely by its per-subject copies.
                            changes.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deduplicates per detail for removals and on the parent's Subjects otherwise, copying
        /// each list before clearing it so SubjectHelper.UniqueSubjects reads the original entries.
        /// </summary>
        private void ProcessUniqueSubjectsChanges(ADChangeElem parentElem)
        {
            if (parentElem.ctChangeType == ChangeType.Removed)
            {
                //
                // Remove duplicates but preserve subjects that are still different
                //
                foreach (ADChangeDetails details in parentElem.arrDetails)
                {
                    List<Subject> listToClear = new List<Subject>(details.Subjects);
                    {
                        details.Subjects.Clear();
                        details.Subjects.AddRange(SubjectHelper.UniqueSubjects(listToClear));
                    }
                }
            }
            else
            {
                //
                // Remove duplicates from subjects
                //
                List<Subject> listToClear = new List<Subject>(parentElem.Subjects);
                parentElem.Subjects.Clear();
                parentElem.Subjects.AddRange(SubjectHelper.UniqueSubjects(listToClear));
            }
        }
    }
}
