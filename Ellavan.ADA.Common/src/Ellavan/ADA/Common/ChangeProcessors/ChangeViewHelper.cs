/*
 * Builds copies of change elements and details that keep only chosen subjects, and removes
 * duplicate subjects in place. CreateElemDetailAndAddToElem combines the other clone helpers: it
 * starts from an element clone whose where-changed table is empty, then adds either a detail
 * narrowed to one subject or a full copy of the detail. For a single subject, the who, where and
 * time values are all rebuilt from that subject.
 */
using System.Linq;
using Ellavan.ADA.Common.ChangeProcessors;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public static class ChangeViewHelper
    {
        public static ADChangeDetails CreateDetailWithEmptySubject(ADChangeDetails detail)
        {
            var clonedDetail = new ADChangeDetails(detail);
            clonedDetail.Subjects.Clear();
            clonedDetail.hWhoChanged.Clear();
            clonedDetail.hWhereChanged.Clear();
            clonedDetail.Subjects.Clear();
            return clonedDetail;
        }

        public static ADChangeElem CreateElemDetailAndAddToElem(ADChangeElem elem, ADChangeDetails detail, Subject subject = null)
        {
            ADChangeElem clonedElem = CreateElemWithEmptySubject(elem);
            ADChangeDetails clonedDetail = null;
            // With a subject, who and where are keyed by its initiator, so the detail reports only
            // that subject's change, its server and its time.
            if (subject != null)
            {
                clonedDetail = CreateDetailWithEmptySubject(detail);
                clonedDetail.Subjects.Add(subject);
                clonedDetail.hWhoChanged[subject.Initiator] = subject.ModificationTime;
                clonedDetail.hWhereChanged.Clear();
                clonedDetail.hWhereChanged[subject.Initiator] = new List<string>() { subject.OriginatingServer };
                clonedDetail.when = subject.ModificationTime;
                clonedElem.when = subject.ModificationTime;
            }
            else
            {
                clonedDetail = new ADChangeDetails(detail);
                // Without a subject, the element time becomes the latest subject modification
                // time. For example, subjects at 10:00 and 10:05 give 10:05. An empty subject list
                // leaves clonedElem.when as it was.
                if (detail.Subjects.Count > 0)
                    clonedElem.when = detail.Subjects.Max(a => a.ModificationTime);
            }

            clonedElem.arrDetails.Add(clonedDetail);
            return clonedElem;
        }

        public static ADChangeElem CreateElemWithEmptySubject(ADChangeElem elem)
        {
            var clone = new ADChangeElem(elem, false, false);
            clone.hWhereChanged.Clear();
            return clone;
        }

        public static ADChangeElem CreateElemCloneWithDetail(ADChangeElem source, ADChangeDetails detail)
        {
            ADChangeElem clonedElem = CreateElemWithEmptySubject(source);
            ADChangeDetails clonedDetail = CreateDetailWithEmptySubject(detail);
            clonedElem.arrDetails.Add(clonedDetail);
            return clonedElem;
        }

        public static void LeaveOneEntryForSingleUser(ADChangeElem elem)
        {
            // Walks details from last to first, and rewrites only details with more than one
            // subject.
            for (int i = elem.arrDetails.Count - 1; i >= 0; i--)
            {
                var detail = elem.arrDetails[i] as ADChangeDetails;
                if (detail.Subjects.Count > 1)
                {
                    // The subjects are copied before the call because the original list is cleared
                    // before the unique ones are added back.
                    var uniqueSubjects = SubjectHelper.UniqueSubjects(new List<Subject>(detail.Subjects));
                    detail.Subjects.Clear();
                    detail.Subjects.AddRange(uniqueSubjects);
                }
            }
        }
    }
}
