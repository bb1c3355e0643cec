/*
 * Fills in who made, and the details of, synthetic changes from Exchange admin audit log events.
 * The constructor keeps a filtered copy of the parsed changes. Each ProcessEvent call then matches
 * one event's modified object against that copy by object path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Exchange
{
    internal sealed class ExchangeAuditHandler : IAuditLoggingEntryHandler
    {
        private static readonly string[] ModifiedCmdlets = { "ModifiedCmdlet1", "ModifiedCmdlet2", "ModifiedCmdlet3" };
        private static readonly string[] RemovedCmdlets = { "RemovedCmdlet1", "RemovedCmdlet2", "RemovedCmdlet3" };

        private List<IChange> m_parsedEvents = new List<IChange>();

        public ExchangeAuditHandler(IEnumerable< IChange > parsedEvents)
        {
            // Only changes kept by AuditChangeCollector.FilterRelevantChanges are ever matched
            // against events.
            m_parsedEvents.AddRange(AuditChangeCollector.FilterRelevantChanges(parsedEvents));
        }

        public void ProcessEvent(AALResult._Event evnt)
        {
            UpdateAALWho(evnt);
        }

        private void UpdateAALWho(AALResult._Event evnt)
        {
            // Events whose modified object is not a canonical name are ignored, because only
            // canonical names can be converted to an object path for comparison.
            if (!ADsPathDetector.IsCanonicalName(evnt.ObjectModified))
                return;

            string objectModified = ADPathConverter.ConvertCNToObjectPath(evnt.ObjectModified);

            // Every element must be an ADChangeElem, or the foreach cast throws.
            foreach (ADChangeElem change in m_parsedEvents)
            {
                if (!change.Synthetic)
                    continue;

                if (change.strObjectPath.EqualsCaseInsensitive(objectModified))
                {
                    // && binds tighter than ||. A Modified change therefore matches only a cmdlet
                    // from ModifiedCmdlets, and a Removed change only one from RemovedCmdlets,
                    // with case ignored.
                    if (change.ctChangeType == AuditDataModel.ChangeType.Modified && ModifiedCmdlets.Contains(evnt.Cmdlet, StringComparer.OrdinalIgnoreCase) || change.ctChangeType == AuditDataModel.ChangeType.Removed && RemovedCmdlets.Contains(evnt.Cmdlet, StringComparer.OrdinalIgnoreCase))
                        UpdateWhoAndDetails(change, evnt);
                }
            }
        }

        private static void UpdateWhoAndDetails(ADChangeElem change, AALResult._Event evnt)
        {
            // A change is only overwritten when the helper reports that its current who value is
            // bad.
            if (AALWhoUpdaterServices.ADElemContainsBadWho(change))
                AALWhoUpdaterServices.UpdateWhoADElemAndDetails(change, evnt);
        }
    }
}
