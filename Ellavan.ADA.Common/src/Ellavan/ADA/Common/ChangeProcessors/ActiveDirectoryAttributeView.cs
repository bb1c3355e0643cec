/*
 * Splits each validation change into narrower changes grouped by who changed which attributes,
 * then stamps every resulting change with a fresh DuplicateId. For each validation entry, three
 * passes run in a fixed order: details with no subjects are gathered into one change, details with
 * several subjects each get their own change, and the remaining single-subject details are grouped
 * per subject. The first two passes remove what they take from the source element, so the third
 * pass sees only what is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using System.Diagnostics;
using Ellavan.ADA.Common.Registry;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class ActiveDirectoryAttributeView : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            Trace.TraceInformation("ActiveDirectoryAttributeView:  entering");
            // Iterating from the end means the changes appended below land past i and are never
            // revisited, and RemoveAt(i) drops only the original entry.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                ADChangeElem adce = changes[i] as ADChangeElem;

                ChangeViewHelper.LeaveOneEntryForSingleUser(adce);
                // Each entry is cast to ADChangeElem; only validation changes are split, and all
                // others stay as they are.
                if (((ADChangeElem)changes[i]).ctChangeType != ChangeType.validation)
                {
                    continue;
                }
                ADChangeElem newChange = null;
                // With the optimization on, the original element is split in place and its details
                // are moved out of it; otherwise a clone is split, and the original stays
                // untouched until it is removed.
                if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LargeDataOptimizationEnabled)
                {
                    newChange = changes[i] as ADChangeElem;
                }
                else
                {
                    newChange = ((ICloneable<IChange>)changes[i]).Clone() as ADChangeElem;
                }

                changes.AddRange(CreateOwnModificationAttributeChange(newChange));

                changes.AddRange(CreateOtherModificationAttributeChange(newChange));

                changes.AddRange(CreateWithTheSameDetailChange(newChange));

                changes.RemoveAt(i);
            }

            // Runs after all splitting, so every change in the list, whether new or kept, receives
            // a new identifier.
            foreach (IChange change in changes)
            {
                change.DuplicateId = IdentifierCreator.CreateGuid();
            }

            Trace.TraceInformation("ActiveDirectoryAttributeView:  exiting");
        }

        private IList<IChange> CreateOwnModificationAttributeChange(ADChangeElem elem)
        {
            List<IChange> result = new List<IChange>();
            ADChangeElem newNode = null;
            // Backward iteration keeps RemoveAt from skipping details, and means details after the
            // first are appended in reverse of their source order.
            for (int i = elem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails detail = elem.arrDetails[i] as ADChangeDetails;
                if (detail.Subjects.Count != 0)
                    continue;
                if (newNode == null)
                {
                    newNode = ChangeViewHelper.CreateElemDetailAndAddToElem(elem, detail, null);
                    result.Add(newNode);
                }
                else
                {
                    newNode.arrDetails.Add(detail);
                }
                elem.arrDetails.RemoveAt(i);
            }
            return result;
        }

        private IList<IChange> CreateOtherModificationAttributeChange(ADChangeElem elem)
        {
            List<IChange> result = new List<IChange>();

            for (int i = elem.arrDetails.Count - 1; i >= 0; i--)
            {
                ADChangeDetails detail = elem.arrDetails[i] as ADChangeDetails;
                // Details with zero subjects were already taken by the previous pass; those with
                // exactly one are left for grouping.
                if (detail.Subjects.Count <= 1)
                    continue;

                result.Add(ChangeViewHelper.CreateElemDetailAndAddToElem(elem, detail, null));
                elem.arrDetails.RemoveAt(i);
            }

            return result;
        }


        private IList<IChange> CreateWithTheSameDetailChange(ADChangeElem elem)
        {
            List<IChange> result = new List<IChange>();

            Dictionary<Subject, List<ADChangeDetails>> dt;

            dt = new Dictionary<Subject, List<ADChangeDetails>>();

            // Example: details d1 and d2 from subject s1 and d3 from s2 give two changes, {d1,d2}
            // and {d3}. elem is not emptied here; the caller removes the original entry
            // afterwards.
            foreach (ADChangeDetails detail in elem.arrDetails)
            {
                if (detail.Subjects.Count == 1)
                {
                    List<ADChangeDetails> lst;

                    if (!dt.TryGetValue(detail.Subjects.First(), out lst))
                    {
                        lst = new List<ADChangeDetails>();
                        dt.Add(detail.Subjects.First(), lst);
                    }

                    lst.Add(detail);
                }
            }

            foreach (List<ADChangeDetails> lst in dt.Values)
            {
                ADChangeElem newNode = null;
                foreach (ADChangeDetails detail in lst)
                {
                    if (newNode == null)
                    {
                        newNode = ChangeViewHelper.CreateElemDetailAndAddToElem(elem, detail, null);
                    }
                    else
                    {
                        newNode.arrDetails.Add(detail);
                    }
                }
                if (newNode != null)
                {
                    result.Add(newNode);
                }
            }

            return result;
        }
    }
}
