/*
 * Splits one aggregated Active Directory change element into separate change elements by subject.
 * ApplyView first removes duplicate subjects, then branches on the change type. For removals it
 * emits a group of subjectless details, one element per multi-subject detail, and the per-subject
 * groups from ProcessDelegationChanges. For other changes with more than one constructed subject
 * it emits one full copy per subject; otherwise it returns the input. The helpers walk arrDetails
 * from the last index down and mutate the parent they are given, so the order ApplyView calls them
 * in matters.
 */
namespace Ellavan.ADA.Common.ChangeProcessors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.ADA.AuditDataModel;

    using global::Constants;


    public class ActiveDirectoryEventView : IChangeView
    {
        #region Private methods

        /// <summary>
        /// Gathers every detail with no subjects into one new element and takes those details out
        /// of the parent. The first match found, which is the last in the list, seeds the element
        /// through ChangeViewHelper.CreateElemDetailAndAddToElem, and later matches are appended to
        /// its arrDetails. The result has zero or one entries.
        /// </summary>
        private IList<IChange> ProcessDirectoryServiceChangesChain(ADChangeElem parentElem)
        {
            List<IChange> ret = new List<IChange>();
            ADChangeElem dirServiceChanges = null;

            for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails details = parentElem.arrDetails[i] as ADChangeDetails;

                if (details.Subjects.Count == 0)
                {
                    if (dirServiceChanges == null)
                    {
                        dirServiceChanges = ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, details);
                        ret.Add(dirServiceChanges);
                    }
                    else
                    {
                        dirServiceChanges.arrDetails.Add(details);
                    }

                    // RemoveAt(i) is safe here only because the loop runs downward, so the lower
                    // indices still to be visited do not shift.
                    parentElem.arrDetails.RemoveAt(i);
                }
            }

            return ret;
        }

        /// <summary>
        /// Same grouping of subjectless details as ProcessDirectoryServiceChangesChain, but the
        /// details stay in the parent; ApplyView uses this variant for removals.
        /// </summary>
        private IList<IChange> ProcessDirectoryServiceChangesProperty(ADChangeElem parentElem)
        {
            List<IChange> ret = new List<IChange>();

            ADChangeElem dirServiceChanges = null;

            for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails details = parentElem.arrDetails[i] as ADChangeDetails;

                if (details.Subjects.Count == 0)
                {
                    if (dirServiceChanges == null)
                    {
                        dirServiceChanges = ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, details);
                        ret.Add(dirServiceChanges);
                    }
                    else
                    {
                        dirServiceChanges.arrDetails.Add(details);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Each detail carrying two or more subjects becomes its own element and is removed from
        /// the parent; details with zero or one subject stay in place.
        /// </summary>
        private IList<IChange> ProcessMultiSubjectChanges(ADChangeElem parentElem)
        {
            ADChangeDetails singleSubject = null;
            List<IChange> ret = new List<IChange>();
            for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails details = parentElem.arrDetails[i] as ADChangeDetails;

                if (details.Subjects.Count <= 1)
                {
                    continue;
                }

                singleSubject = details;

                ret.Add(ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, singleSubject));
                parentElem.arrDetails.RemoveAt(i);
            }

            return ret;
        }

        /// <summary>
        /// Like ProcessMultiSubjectChanges but the details stay in the parent, so
        /// ProcessDelegationChanges still sees them later in ApplyView.
        /// </summary>
        private IList<IChange> ProcessMultiSubjectNoRemove(ADChangeElem parentElem)
        {
            ADChangeDetails singleSubject = null;
            List<IChange> ret = new List<IChange>();
            for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails details = parentElem.arrDetails[i] as ADChangeDetails;

                if (details.Subjects.Count <= 1)
                {
                    continue;
                }

                singleSubject = details;

                ret.Add(ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, singleSubject));
            }

            return ret;
        }

        /// <summary>Groups the details by subject, one change per subject.</summary>
        /// <param name="parentElem">The parent elem.</param>
        private IEnumerable<IChange> ProcessDelegationChanges(ADChangeElem parentElem)
        {
            // Lazy iterator: nothing runs until the caller enumerates, so it sees the parent's
            // details as earlier steps in ApplyView left them.
            ADChangeDetails singleSubject;

            // With zero or one detail there is nothing to regroup, and the parent itself is
            // yielded.
            if (parentElem.arrDetails.Count > 1)
            {
                // Keyed by Subject, so grouping relies on Subject equality.
                Dictionary<Subject, List<ADChangeDetails>> dic = new Dictionary<Subject, List<ADChangeDetails>>();

                for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
                {
                    singleSubject = parentElem.arrDetails[i] as ADChangeDetails;

                    if (singleSubject.Subjects.Count == 1)
                    {
                        List<ADChangeDetails> tmp;

                        if (!dic.TryGetValue(
                            singleSubject.Subjects.First(), out tmp))
                        {
                            tmp = new List<ADChangeDetails>();
                            dic.Add(singleSubject.Subjects.First(), tmp);
                        }

                        tmp.Add(singleSubject);
                    }
                    else
                    {
                        // A multi-subject detail is copied once per subject, each copy cut down to
                        // that one subject; a detail with no subjects joins no group. Example:
                        // details A{s1} and B{s1,s2}, visited B first, give a group for s1 holding
                        // a copy of B then A, and a group for s2 holding a copy of B.
                        foreach (Subject subject in singleSubject.Subjects)
                        {
                            List<ADChangeDetails> tmp;
                            if (!dic.TryGetValue(subject, out tmp))
                            {
                                tmp = new List<ADChangeDetails>();
                                dic.Add(subject, tmp);
                            }

                            ADChangeDetails subjectChange = new ADChangeDetails(singleSubject);
                            subjectChange.Subjects.Clear();
                            subjectChange.Subjects.Add(subject);

                            tmp.Add(subjectChange);
                        }
                    }
                }

                foreach (List<ADChangeDetails> subjectDetails in dic.Values)
                {
                    // Each group becomes a fresh element built from the parent with an empty
                    // subject.
                    ADChangeElem e = ChangeViewHelper.CreateElemWithEmptySubject(parentElem);
                    foreach (ADChangeDetails d in subjectDetails)
                    {
                        e.arrDetails.Add(d);
                    }

                    yield return e;
                }
            }
            else
            {
                yield return parentElem;
            }
        }

        /// <summary>Filters unique subjects.</summary>
        /// <param name="parentElem">The parent elem.</param>
        private void ProcessUniqueSubjectsChanges(ADChangeElem parentElem)
        {
            // For removals the subjects live on each detail, so duplicates are removed per detail;
            // otherwise from the parent's own Subjects.
            if (parentElem.ctChangeType == ChangeType.Removed)
            {
                //Remove duplicates but preserve subjects that are still different
                foreach (ADChangeDetails details in parentElem.arrDetails)
                {
                    // Copied first because the list is cleared on the next line and refilled from
                    // what SubjectHelper.UniqueSubjects returns for the original entries.
                    List<Subject> listToClear = new List<Subject>(details.Subjects);
                    {
                        details.Subjects.Clear();
                        details.Subjects.AddRange(SubjectHelper.UniqueSubjects(listToClear));
                    }
                }
            }
            else
            {
                //Remove duplicates from subjects
                List<Subject> listToClear = new List<Subject>(parentElem.Subjects);
                parentElem.Subjects.Clear();
                parentElem.Subjects.AddRange(SubjectHelper.UniqueSubjects(listToClear));
            }
        }

        /// <summary>
        /// For each single-subject detail, moves every earlier detail with the same single subject
        /// into a new element seeded from it, then removes the seed too; unmatched details stay in
        /// the parent.
        /// </summary>
        private IList<IChange> ProcessMultiSubjectDetails(ADChangeElem parentElem)
        {
            ADChangeDetails singleSubject = null;
            List<IChange> ret = new List<IChange>();
            if (parentElem.arrDetails.Count > 1)
            {
                for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
                {
                    ADChangeElem foundElem = null;
                    singleSubject = parentElem.arrDetails[i] as ADChangeDetails;
                    if (singleSubject.Subjects.Count == 1)
                    {
                        for (int j = i - 1; j >= 0; j--)
                        {
                            ADChangeDetails currentSubject = parentElem.arrDetails[j] as ADChangeDetails;
                            if (currentSubject.Subjects.Count == 1 && currentSubject.Subjects.First().Equals(singleSubject.Subjects.First()))
                            {
                                if (foundElem == null)
                                {
                                    foundElem = ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, singleSubject);
                                }

                                foundElem.arrDetails.Add(currentSubject);
                                parentElem.arrDetails.RemoveAt(j);
                                // Removing index j below i shifts the seed down by one, so i
                                // follows it. Example: [X{s}, Y{t}, Z{s}]: at i=2 Z seeds, X at
                                // j=0 is moved and removed, i becomes 1, and RemoveAt(1) below
                                // removes Z, leaving [Y].
                                i--;
                            }
                        }

                        if (foundElem != null)
                        {
                            ret.Add(foundElem);
                            parentElem.arrDetails.RemoveAt(i);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Each detail with exactly one subject becomes its own element and is removed from the
        /// parent.
        /// </summary>
        private IList<IChange> ProcessSingleSubjectChanges(ADChangeElem parentElem)
        {
            ADChangeDetails singleSubject = null;
            List<IChange> ret = new List<IChange>();
            for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails details = parentElem.arrDetails[i] as ADChangeDetails;

                if (details.Subjects.Count != 1)
                {
                    continue;
                }

                singleSubject = details;

                ret.Add(ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, singleSubject));
                parentElem.arrDetails.RemoveAt(i);
            }

            return ret;
        }

        /// <summary>
        /// Same as ProcessSingleSubjectChanges, but the details remain in the parent.
        /// </summary>
        private IList<IChange> ProcessSingleSubjectNoRemove(ADChangeElem parentElem)
        {
            ADChangeDetails singleSubject = null;
            List<IChange> ret = new List<IChange>();
            for (int i = parentElem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails details = parentElem.arrDetails[i] as ADChangeDetails;

                if (details.Subjects.Count != 1)
                {
                    continue;
                }

                singleSubject = details;

                ret.Add(ChangeViewHelper.CreateElemDetailAndAddToElem(parentElem, singleSubject));

            }

            return ret;
        }

        #endregion

        #region Interface implementation

        public IEnumerable<IChange> ApplyView(IChange change)
        {
            ADChangeElem parentElem = change as ADChangeElem;

            ProcessUniqueSubjectsChanges(parentElem);

            // For removals the three steps run in sequence on the same parent, and the first two
            // leave its details in place.
            if (parentElem.ctChangeType == ChangeType.Removed)
            {
                foreach (IChange change1 in ProcessDirectoryServiceChangesProperty(parentElem))
                {
                    yield return change1;
                }
                foreach (IChange change1 in ProcessMultiSubjectNoRemove(parentElem))
                {
                    yield return change1;
                }
                foreach (IChange change1 in ProcessDelegationChanges(parentElem))
                {
                    yield return change1;
                }
            }
            else if (parentElem.ConstructedSubjects.Count > 1)
            {
                // Multiple subjects => separate change
                for (int i = 0; i < parentElem.ConstructedSubjects.Count; i++)
                {
                    // One element per constructed subject, each holding copies of all details and
                    // the subject at the same index in Subjects. Example: two constructed subjects
                    // give two elements with identical details, one for Subjects[0], one for
                    // Subjects[1].
                    ADChangeElem newElem = ChangeViewHelper.CreateElemWithEmptySubject(parentElem);
                    foreach (ADChangeDetails details in parentElem.arrDetails)
                    {
                        newElem.arrDetails.Add(new ADChangeDetails(details));
                    }

                    newElem.Subjects.Add(parentElem.Subjects[i]);
                    yield return newElem;
                }
            }
            else
            {
                // With one constructed subject or none, the original change passes through,
                // changed only by subject deduplication.
                yield return change;
            }
        }

        #endregion
    }
}
