/*
 * Removes the path-change details that objects pick up when a container above them is renamed or
 * moved. Containers are taken to be Modified changes whose new object path is set and differs,
 * ignoring case, from the old one. For every such container, each other Modified object loses one
 * subject-less DistinguishedName detail whose new value starts with the container's new path and
 * is longer than it. A change left with no details is removed.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class RenamedObjectsProcessor : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            ProcessRenamedChanges(changes);
        }

        private static List<ADChangeElem> GetDirectlyChanged(IList<IChange> changes)
        {
            var directChanges = new List<ADChangeElem>();

            foreach (ADChangeElem change in changes)
            {
                if (change.ctChangeType != ChangeType.Modified)
                {
                    continue;
                }
                if (!change.strObjectPath.Equals(change.strObjectPath_New, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(change.strObjectPath_New))
                {
                    directChanges.Add(change);
                }
            }

            return directChanges;
        }

        private static void ProcessRenamedChanges(IList<IChange> changes)
        {
            var renamedContainers = GetDirectlyChanged(changes);

            ProcessRenamedChanges(changes, renamedContainers);
        }

        private static void ProcessRenamedChanges(IList<IChange> changes, IEnumerable<ADChangeElem> renamedContainers)
        {
            foreach (ADChangeElem renamedContainer in renamedContainers)
            {
                // The container list is a separate list, so a container removed from the changes
                // here still filters the others.
                for (int i = changes.Count - 1; i >= 0; i--)
                {
                    var change = changes[i] as ADChangeElem;
                    if (!renamedContainer.strObjectGuid.Equals(change.strObjectGuid, StringComparison.OrdinalIgnoreCase) &&
                            change.ctChangeType == ChangeType.Modified)
                    {
                        for (int j = change.arrDetails.Count - 1; j >= 0; j--)
                        {
                            var detail = (ADChangeDetails)change.arrDetails[j];
                            // The property-name match is case-sensitive. The length test skips a
                            // value equal to the container path itself: path "abc" matches "abcd"
                            // but not "abc".
                            if (String.Compare(detail.strPropName_Full, "DistinguishedName") == 0 &&
                                    !string.IsNullOrEmpty(detail.strNewVal) && detail.strNewVal.Length > renamedContainer.strObjectPath_New.Length &&
                                    detail.strNewVal.StartsWith(renamedContainer.strObjectPath_New, StringComparison.OrdinalIgnoreCase) &&
                                    detail.Subjects.Count == 0)
                            {
                                change.arrDetails.RemoveAt(j);
                                // At most one detail per change is removed for each container.
                                break;
                            }
                        }
                        if (change.arrDetails.Count == 0)
                        {
                            changes.RemoveAt(i);
                        }
                    }
                }
            }
        }
    }
}
