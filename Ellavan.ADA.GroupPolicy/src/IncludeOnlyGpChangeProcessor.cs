/*
 * Filters a change list in place down to group policy changes, for both native AD change lists and
 * generic change lists. Each entry is treated as an ADChangeElem. An entry is removed if its
 * object type is empty or is neither a group policy type nor a GPO STT type. Otherwise its details
 * are cut to the properties that matter for its kind, and some entries left with no details are
 * dropped. Entries that are kept are also changed, because their arrDetails is replaced with the
 * filtered list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.ChangesProcessors;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.ADA.GroupPolicy.Workflow;

namespace Ellavan.ADA.GroupPolicy
{
    class IncludeOnlyGpChangeProcessor : INativeChangeProcessor, IChangesProcessor
    {
        public void ProcessChanges(IList<ADChangeElem> changes)
        {
            RemoveUnreferencedStaChanges(changes);
        }

        public void ProcessChanges(IList<IChange> changes)
        {
            RemoveUnreferencedStaChanges(changes);
        }

        private void RemoveUnreferencedStaChanges<T>(IList<T> changes)
        {
            // Walking backwards means RemoveAt(i) only shifts entries that have already been
            // visited. A forward walk would skip the entry after each removal.
            for (var i = changes.Count - 1; i >= 0; i--)
            {
                var staChange = changes[i] as ADChangeElem;

                bool removed = false;
                // The flag keeps the detail steps from running on an entry that this step has
                // already removed.
                RemoveUnreferencedGPChangesElements(staChange, () =>
                {
                    changes.RemoveAt(i);
                    removed = true;
                });

                if (!removed)
                {
                    // Both detail steps run in turn on the same entry, and each replaces
                    // arrDetails first, so the details are pruned even when the entry stays.
                    RemoveUnreferencedWitnessNames(staChange, () => changes.RemoveAt(i));
                    RemoveUnreferencedSubjects(staChange, () => changes.RemoveAt(i));
                }
            }
        }

        private void RemoveUnreferencedGPChangesElements(ADChangeElem staChange, Action removeAction)
        {
            if (string.IsNullOrEmpty(staChange.strObjectType) || !IsGpChange(staChange))
            {
                removeAction();
            }
        }

        private void RemoveUnreferencedWitnessNames(ADChangeElem staChange, Action removeAction)
        {
            if (IsSubjectsChanges(staChange))
            {
                staChange.arrDetails = GetSubjectDetails(staChange);
                // The filter runs before this check. A Modified entry with no processed GP
                // property left stays, with an empty arrDetails. Only a Removed entry with nothing
                // left is dropped.
                if (staChange.What != ChangeType.Removed) return;
                if (staChange.arrDetails.Count == 0)
                {
                    removeAction();
                }
            }
        }

        private void RemoveUnreferencedSubjects(ADChangeElem staChange, Action removeAction)
        {
            if (IsGpoSttChanges(staChange))
            {
                staChange.arrDetails = GetMatchedGpoChangesDetails(staChange);
                // The rule is reversed here. A Modified entry always stays, while an entry of any
                // other change type is dropped when no detail matches.
                if (staChange.What != ChangeType.Modified)
                {
                    if (staChange.arrDetails.Count == 0)
                    {
                        removeAction();
                    }
                }
            }
        }

        private static bool IsGpChange(ADChangeElem c)
        {
            if (GroupPolicyChangeMatcher.IsGroupPolicyChange(c.strObjectType)) return true;
            // An entry of the GPO STT type or description counts as a group policy change even
            // when IsGroupPolicyChange rejects its type.
            return IsGpoSttChanges(c) ? true : false;
        }

        private static bool IsGpoSttChanges(ADChangeElem c)
        {
            return c.strObjectType.EqualsCaseInsensitive(Common.SttResources.UntranslatableRes.GpoSTTType)
                   || c.strObjectType.EqualsCaseInsensitive(Common.SttResources.UntranslatableRes.GpoSTTDesc);
        }

        private static bool IsGpoSttChange(ADChangeElem c, ADChangeDetails d)
        {
            return GroupPolicyChangeMatcher.IsGroupPolicyChange(c.strObjectType, d.strPropName);
        }

        private ArrayList GetMatchedGpoChangesDetails(ADChangeElem c)
        {
            // Builds a new ArrayList of the matching details and does not edit the old list.
            return new ArrayList(c.arrDetails.Cast<ADChangeDetails>().ToList()
                                                .Where(d => IsGpoSttChange(c, d))
                                                .ToArray());
        }

        private static bool IsSubjectsChanges(ADChangeElem c)
        {
            return GroupPolicyChangeMatcher.IsGroupPolicyChange(c.strObjectType);
        }

        private ArrayList GetSubjectDetails(ADChangeElem c)
        {
            return new ArrayList(c.arrDetails.Cast<ADChangeDetails>().ToList()
                                               .Where(d => IsGpChange(c, d))
                                               .ToArray());
        }

        private static bool IsGpChange(ADChangeElem c, ADChangeDetails d)
        {
            // A detail matches when its full property name equals any value of
            // GpProcessedProperties.PropertyNames, ignoring case.
            return ChangeProviderEngine.GpProcessedProperties.PropertyNames.Values.Any(p => p.EqualsCaseInsensitive(d.strPropName_Full));
        }
    }
}
