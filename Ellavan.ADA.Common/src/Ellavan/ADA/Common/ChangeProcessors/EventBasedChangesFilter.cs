/*
 * Uses details that carry an omit marker in strOmitDetail to flag other details of the same object
 * whose property name matches that marker. The public FilterEventBasedChanges sorts the elements
 * by ObjectSid and groups consecutive elements that share a SID. For each group it collects the
 * details without a marker as candidates. Each detail in the group that has a marker or came from
 * an event is then matched against those candidates. Matches get bDeleted, which Applay_bDeleted
 * applies to the whole set at the end. At verbose level, every element is traced before and after.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class EventBasedChangesFilter : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            Trace.TraceInformation("Filtering event-based generated changes by usnchanged, usnoriginating");

            var _changes = changes as ADChanges;

            FilterEventBasedChanges(_changes);

            Trace.TraceInformation("Cannot filter event-based changes");
        }

        public static void FilterEventBasedChanges(ADChanges changes)
        {
            TraceHelper.TraceVerbose($"filtering changes for servers with usnchanged/usndest metadata");
            var list = new List<ADChangeElem>();
            // At verbose level, elements are copied one by one from changes.changes so each can be
            // traced. Otherwise the set itself is enumerated.
            if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
            {
                foreach (ADChangeElem item in changes.changes)
                {
                    var elemText = item.ToString();
                    list.Add(item);
                    TraceHelper.TraceVerbose(elemText);
                }
            }
            else
            {
                list.AddRange(changes);
            }

            IComparer<ADChangeElem> comparer = new ActiveDirectoryObjectSidComparer();
            // Sorting puts elements with equal ObjectSid next to each other, and the grouping loop
            // below relies on that order.
            list.Sort(comparer);

            // i advances only inside the inner loop, and each pass takes one run of equal SIDs.
            // For example, SIDs A, A, B give the groups {A, A} and {B}.
            for (int i = 0; i < list.Count; )
            {
                var objectSid = list[i].ObjectSid;

                var elems = new List<ADChangeElem>();
                var details = new List<ADChangeDetails>();

                elems.Add(list[i]);

                // Only details without an omit marker are candidates for being flagged.
                foreach (ADChangeDetails det in list[i].arrDetails)
                    if (string.IsNullOrEmpty(det.strOmitDetail))
                        details.Add(det);

                while (true)
                {
                    ++i;
                    if (i >= list.Count || !list[i].ObjectSid.Equals(objectSid))
                        break;

                    elems.Add(list[i]);

                    foreach (ADChangeDetails det in list[i].arrDetails)
                        if (string.IsNullOrEmpty(det.strOmitDetail))
                            details.Add(det);
                }

                FilterEventBasedChanges(elems, details);
            }

            ActiveDirectoryChangesService.Applay_bDeleted(changes);
            TraceHelper.TraceVerbose("After filtering");

            if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                changes.ForEach(a =>
                {
                    TraceHelper.TraceVerbose(a.ToString());
                });
        }

        static void FilterEventBasedChanges(IEnumerable<ADChangeElem> elems, IEnumerable<ADChangeDetails> details)
        {
            foreach (ADChangeElem elem in elems)
                foreach (ADChangeDetails det in elem.arrDetails)
                {
                    // Details with no marker that did not come from an event are skipped. Only
                    // marked or event-based details drive the search.
                    if (string.IsNullOrEmpty(det.strOmitDetail) && !det.bFromEvent)
                        continue;

                    FilterEventBasedChanges(det, details);
                }
        }

        static void FilterEventBasedChanges(ADChangeDetails target, IEnumerable<ADChangeDetails> details)
        {
            foreach (ADChangeDetails det in details)
            {
                if (!string.IsNullOrEmpty(det.strOmitDetail))
                    continue;

                // A candidate matches when the target's marker equals its short or full property
                // name, ignoring case.
                if (target.strOmitDetail.Equals(det.strPropName, System.StringComparison.OrdinalIgnoreCase) ||
                    target.strOmitDetail.Equals(det.strPropName_Full, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The target takes the matching candidate's new-value origin, except for
                    // msExchMailboxGuid.
                    if (!target.strPropName_Full.Equals("msExchMailboxGuid", System.StringComparison.OrdinalIgnoreCase))
                    {
                        target.strNewValOrigin = det.strNewValOrigin;
                    }

                    // For userAccountControl, a false result from ProcessUserAccountControl ends
                    // the scan for this target and leaves the candidate in place. A true result
                    // marks the candidate deleted.
                    if (det.strPropName_Full.Equals("userAccountControl", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (!ProcessUserAccountControl(det))
                            break;

                        Trace.TraceError("filtering {0}/{1} for {2}", det.strNewVal, det.strOldVal, det.strPropName_Full);
                        det.bDeleted = true;
                    }
                    else if (target.strOmitDetail.Equals("badPasswordTime", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // processing badpasswordtime
                        ADChangeBuilder.ProcessAdditionalUserAccountControlOptions(det);

                        if (!det.bDeleted)
                            return;
                    }

                    // Every other match is flagged here. Elements are removed later, by
                    // Applay_bDeleted.
                    det.bDeleted = true;
                }
            }
        }

        /// <summary>
        /// Returns false untouched when the detail has a marker. Otherwise it normalises the old
        /// and new values with ProcessUAC, marks the detail multi-valued, and returns
        /// ProcessDirsyncUAC's result. The caller only passes details without a marker.
        /// </summary>
        static bool ProcessUserAccountControl(ADChangeDetails userAccountControlDetails)
        {
            if (!string.IsNullOrEmpty(userAccountControlDetails.strOmitDetail))
                return false;

            ActiveDirectoryServices.LDAPOperations.nwUserAccountControl.ProcessUAC(ref userAccountControlDetails.strOldVal, ref userAccountControlDetails.strNewVal);
            userAccountControlDetails.bMulti = true;
            return ActiveDirectoryServices.LDAPOperations.nwUserAccountControl.ProcessDirsyncUAC(ref userAccountControlDetails.strOldVal, ref userAccountControlDetails.strNewVal);
        }
    }
}
