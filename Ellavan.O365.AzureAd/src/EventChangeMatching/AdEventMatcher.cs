/*
 * Splits one directory change into per-audit-event changes by matching it against audit events
 * from the reader, and returns the events that matched plus whatever part could not be matched.
 * Match guards InnerMatch. Create and delete actions go to MatchAddAndDeleteEvent, which queries
 * by object guid and operation and makes one copy of the change per unique actor. Modifications
 * are handled detail by detail: the schema picks a rule per object type and property, candidate
 * events come from a guid lookup, a value comparison or the lazily loaded events for the object
 * and operation, and BuildEventGroups turns the detail-to-events map into one change per audit
 * event. MatchByProperty writes PropertyMatchedByValue onto the shared candidate events, and
 * InnerMatch reads it right after each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.AuditDataModelServices;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAd.EventChangeMatching.DiffQueryMatchingRules;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Storage;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    /// <summary>
    /// Holds the reader, the look-back interval and a matching schema; each instance creates its
    /// own schema in the constructor.
    /// </summary>
    internal class AdEventMatcher
    {
        private readonly IAdAuditEventReader<ProcessingAdAuditEvent> m_adAuditEventsReader;

        private readonly DiffQueryMatchingSchema m_diffQueryMatchingSchema;

        /// <summary>
        /// Widens every time-bounded query backwards from TimeWrittenStart; with a start of 10:05
        /// and an interval of 5 minutes the query runs from 10:00 to TimeWritten.
        /// </summary>
        private readonly TimeSpan m_interval;

        public AdEventMatcher(IAdAuditEventReader<ProcessingAdAuditEvent> adAuditEventsReader, TimeSpan interval)
        {
            m_adAuditEventsReader = adAuditEventsReader;
            m_interval = interval;

            m_diffQueryMatchingSchema = new DiffQueryMatchingSchema();
        }

        /// <summary>
        /// Never lets an exception escape: any failure is traced with the change id and stack
        /// trace, and the whole change comes back as unmatched with no split changes and no audit
        /// events.
        /// </summary>
        public AdEventMatchingResult Match(AzureAdChange ev)
        {
            try
            {
                return InnerMatch(ev);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"EventID [{ev.ChangeId}]. {ex.Message}\nStackTrace:\n{ex.StackTrace}");

                return new AdEventMatchingResult(new AzureAdChange[] { }, new ProcessingAdAuditEvent[] { }, ev);
            }
        }

        private AdEventMatchingResult InnerMatch(AzureAdChange ev)
        {
            // Create and delete changes skip the per-detail matching and are matched as a whole by
            // object guid and operation.
            if (ev.Action == ActionType.Create || ev.Action == ActionType.Delete)
            {
                return MatchAddAndDeleteEvent(ev);
            }

            // Every detail gets an empty list up front, so every detail is a key for the loop
            // below and for BuildEventGroups, even one that ends up with no events.
            var detailGroups = new Dictionary<AzureAdChangeDetail, List<ProcessingAdAuditEvent>>();
            foreach (var detail in ev.ChangeDetails)
            {
                detailGroups[detail] = new List<ProcessingAdAuditEvent>();
            }

            var detailsToMatchDetails = new List<AzureAdChangeDetail>();
            var allMathingAuditEvent = new List<ProcessingAdAuditEvent>();
            List<ProcessingAdAuditEvent> processingAdAuditEvents = null;

            // Loads the events for the object and operation at most once per call, and only if
            // some detail's rule needs them; later calls return the same list, so events and any
            // PropertyMatchedByValue set on them are shared across details.
            Func<IEnumerable<ProcessingAdAuditEvent>> processingAdAuditEventsGetter = () =>
            {
                if (processingAdAuditEvents == null)
                {
                    processingAdAuditEvents = new List<ProcessingAdAuditEvent>();
                    processingAdAuditEvents.AddRange(MatchByActor(ev));
                }

                return processingAdAuditEvents;
            };

            foreach (var detail in detailGroups.Keys)
            {
                // Origination details keep their empty list and are not added to the unmatched
                // list, so they appear in neither the split changes nor the leftover change.
                if (detail.PropertyNameInternal.Equals(OriginationProcessor.AzureOriginationInternalName, StringComparison.OrdinalIgnoreCase)
                    || detail.PropertyNameInternal.Equals(OriginationProcessor.OnPremOriginationInternalName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                IEnumerable<ProcessingAdAuditEvent> curAzureAdChangeEvents = new List<ProcessingAdAuditEvent>();
                var matchingType = m_diffQueryMatchingSchema.GetMatchingType(ev.ObjectType, detail.PropertyNameInternal);

                if (matchingType == DiffQueryMatchingRule.MatchByPropertyGuid)
                {
                    // For on-premises changes the guid lookup is not used; the candidates are the
                    // shared events whose properties mark them as synced from on-premises.
                    if (ev.Origination == Origination.OnPrem)
                    {
                        curAzureAdChangeEvents = processingAdAuditEventsGetter()
                            .Where(e => AzureAdEventOriginationHelper.IsSyncedFromOnPrem(e.Event.Properties)).ToList();
                    }
                    else
                    {
                        curAzureAdChangeEvents = MatchByPropertyGuid(ev, detail);
                    }
                }
                else if (matchingType == DiffQueryMatchingRule.MatchByProperty)
                {
                    // The first matching event's previous value is copied onto the detail itself,
                    // so the copies made later in BuildEventGroups and for the leftover change
                    // carry it. For enum properties empty or null previous values are skipped.
                    curAzureAdChangeEvents = MatchByProperty(ev.ObjectType, detail.PropertyNameInternal, processingAdAuditEventsGetter(), detail.CurrentValues.Select(x => x.Value));
                    if (curAzureAdChangeEvents.Any())
                    {
                        var processingAdAuditEvent = curAzureAdChangeEvents.First();
                        if (processingAdAuditEvent.PropertyMatchedByValue != null)
                        {
                            var previousValue = processingAdAuditEvent.PropertyMatchedByValue.PreviousValue;
                            foreach (var value in previousValue)
                            {
                                if (detail.PropertyType != DetailValueType.Enum || !string.IsNullOrEmpty(value))
                                {
                                    detail.PreviousValues.Add(new AzureAdValue { Value = value });
                                }
                            }
                        }
                    }
                }
                else if (matchingType == DiffQueryMatchingRule.Unmatchable)
                {
                    // An unmatchable property is attributed to every event found for the object
                    // and operation.
                    curAzureAdChangeEvents = processingAdAuditEventsGetter();
                }
                else if (matchingType == DiffQueryMatchingRule.Unknown)
                {
                    // With no rule known, a value match is tried first; if it finds nothing, all
                    // events for the object and operation are used, so the detail is left
                    // unmatched only when that list is empty too.
                    var matchesResult = MatchByProperty(ev.ObjectType, detail.PropertyNameInternal, processingAdAuditEventsGetter(), detail.CurrentValues.Select(x => x.Value));
                    curAzureAdChangeEvents = matchesResult.Count > 0 ? matchesResult : processingAdAuditEventsGetter();
                }

                // allMathingAuditEvent keeps every candidate, duplicates included, while the
                // detail's group keeps only one event per actor.
                if (curAzureAdChangeEvents.Any())
                {
                    allMathingAuditEvent.AddRange(curAzureAdChangeEvents);
                    var uniqueCurAzureAdChangeEvents = curAzureAdChangeEvents.GetUniqueByActor();
                    detailGroups[detail].AddRange(uniqueCurAzureAdChangeEvents);
                }
                else
                {
                    detailsToMatchDetails.Add(detail);
                }
            }

            var result = BuildEventGroups(detailGroups, ev);
            // When every detail found events, the result has no leftover change.
            if (detailsToMatchDetails.Count <= 0)
            {
                return new AdEventMatchingResult(result, allMathingAuditEvent, null);
            }

            // Details that found no events are gathered into one new change that keeps the source
            // modification time.
            var notMatchedEv = AzureAdChangeServices.CopyWithoutDetailsAndSubject(ev);
            notMatchedEv.Subject.ModificationTime = ev.Subject.ModificationTime;

            foreach (var detail in detailsToMatchDetails)
            {
                notMatchedEv.ChangeDetails.Add(AzureAdChangeDetailServices.Copy(detail));
            }

            return new AdEventMatchingResult(result, allMathingAuditEvent, notMatchedEv);
        }

        /// <summary>
        /// The origination flag is true only for creates that come from Azure AD. It is passed to
        /// the reader, and it lets a matched event flagged as synced from on-premises switch the
        /// copy's origination to on-premises. With no events, the original change is returned as
        /// unmatched.
        /// </summary>
        private AdEventMatchingResult MatchAddAndDeleteEvent(AzureAdChange ev)
        {
            var azureAdChanges = new List<AzureAdChange>();
            var addEventAzureLastUpdateTimeUpdated = ev.Action == ActionType.Create && ev.Origination == Origination.AzureAd;
            var auditEvents = MatchAddAndDeleteEvent(ev, addEventAzureLastUpdateTimeUpdated);

            if (auditEvents.Any())
            {
                // One copy of the change is made per unique actor, each with its subject taken
                // from that actor's event.
                var uniqueByActor = auditEvents.GetUniqueByActor();
                foreach (var processingAdAuditEvent in uniqueByActor)
                {
                    var newAzureAdChange = AzureAdChangeServices.CopyWithoutSubject(ev);
                    SubjectUpdater.Update(newAzureAdChange.Subject, processingAdAuditEvent.Event);
                    if (addEventAzureLastUpdateTimeUpdated && AzureAdEventOriginationHelper.IsSyncedFromOnPrem(processingAdAuditEvent.Event.Properties))
                    {
                        newAzureAdChange.Origination = Origination.OnPrem;
                    }

                    azureAdChanges.Add(newAzureAdChange);
                }

                return new AdEventMatchingResult(azureAdChanges, auditEvents, null);
            }

            return new AdEventMatchingResult(azureAdChanges, auditEvents, ev);
        }

        /// <summary>
        /// Inverts the detail-to-events map into an event-to-details map. For example A→[e1] and
        /// B→[e1,e2] become e1→[A,B] and e2→[B], giving two changes: one with copies of A and B,
        /// one with a copy of B. Details with empty lists produce nothing.
        /// </summary>
        private static IEnumerable<AzureAdChange> BuildEventGroups(
            Dictionary<AzureAdChangeDetail, List<ProcessingAdAuditEvent>> detailGroups,
            AzureAdChange srcEv)
        {
            var eventGroups = new Dictionary<ProcessingAdAuditEvent, List<AzureAdChangeDetail>>();
            foreach (var detail in detailGroups.Keys)
            {
                foreach (var auditEvent in detailGroups[detail])
                {
                    if (!eventGroups.ContainsKey(auditEvent))
                    {
                        eventGroups[auditEvent] = new List<AzureAdChangeDetail>();
                    }

                    eventGroups[auditEvent].Add(detail);
                }
            }

            var azureAdChanges = new List<AzureAdChange>();
            foreach (var auditEvent in eventGroups.Keys)
            {
                var azureAdChange = AzureAdChangeServices.CopyWithoutDetailsAndSubject(srcEv);

                SubjectUpdater.Update(azureAdChange.Subject, auditEvent.Event);

                foreach (var detail in eventGroups[auditEvent])
                {
                    azureAdChange.ChangeDetails.Add(AzureAdChangeDetailServices.Copy(detail));
                }

                azureAdChanges.Add(azureAdChange);
            }

            return azureAdChanges;
        }

        private ICollection<ProcessingAdAuditEvent> MatchByProperty(string objectType, string diffQueryProperty,  IEnumerable<ProcessingAdAuditEvent> eventAuditEvents, IEnumerable<string> diffQueryPropertyValues)
        {
            string eventAuditProperty;
            // If the schema names no audit property for this object type and diff property, the
            // diff property name is looked up in the audit events as is.
            if (!m_diffQueryMatchingSchema.TryGetMatchingPrperty(objectType, diffQueryProperty, out eventAuditProperty))
            {
                eventAuditProperty = diffQueryProperty;
            }

            return MatchByProperty(eventAuditProperty, eventAuditEvents, diffQueryPropertyValues);
        }

        /// <summary>
        /// Works in two passes. The first keeps events whose property value equals the diff values,
        /// compared case-insensitively under the current culture. If none match, the second keeps
        /// every event that merely has the property. The result is empty only when no event has the
        /// property at all.
        /// </summary>
        private static ICollection<ProcessingAdAuditEvent> MatchByProperty(string eventAuditProperty, IEnumerable<ProcessingAdAuditEvent> eventAuditEvents, IEnumerable<string> diffQueryPropertyValues)
        {
            var matchesResult = new List<ProcessingAdAuditEvent>();
            foreach (var curEventAuditEvent in eventAuditEvents)
            {
                var curProperty = curEventAuditEvent.Event.Properties.FirstOrDefault(p => p.Name.EqualsOrdinalIgnoreCase(eventAuditProperty));
                if (curProperty != null)
                {
                    var diffQueryPropertyValuesList = diffQueryPropertyValues.ToList();

                    //Workaround: Strange useCase when new property is added but comparison does not work because
                    //in the event it has null value but in the diffquery it has empty string (not null!)
                    var diffQueryPropertyValuesWasEmpty = diffQueryPropertyValuesList.Count == 1 && string.IsNullOrEmpty(diffQueryPropertyValuesList.First());
                    // With the check above, a single empty string in the diff and a single null in
                    // the event, for example, count as equal.
                    var eventPropertyValuesWasEmpty = curProperty.CurrentValue.Count == 1 && string.IsNullOrEmpty(curProperty.CurrentValue.First());
                    if (curProperty.CurrentValue.ContentEquals(diffQueryPropertyValuesList, StringComparer.CurrentCultureIgnoreCase) || (diffQueryPropertyValuesWasEmpty && eventPropertyValuesWasEmpty))
                    {
                        // The matched property is recorded on the event so InnerMatch can read its
                        // previous value.
                        curEventAuditEvent.PropertyMatchedByValue = curProperty;
                        matchesResult.Add(curEventAuditEvent);
                    }
                }
            }

            // Fallback pass: events that have the property but a different value.
            if (matchesResult.IsNullOrEmpty())
            {
                foreach (var curEventAuditEvent in eventAuditEvents)
                {
                    var curProperty = curEventAuditEvent.Event.Properties.FirstOrDefault(p => p.Name.EqualsOrdinalIgnoreCase(eventAuditProperty));
                    if (curProperty != null)
                    {
                        // Cleared because the events are shared across details and may still hold
                        // a property matched for an earlier detail.
                        curEventAuditEvent.PropertyMatchedByValue = null;
                        matchesResult.Add(curEventAuditEvent);
                    }
                }
            }

            return matchesResult;
        }

        /// <summary>
        /// Finds events that link the changed object to the object named by the detail value. An
        /// Add detail takes the guid of its first current value, a Remove detail the guid of its
        /// first previous value, and any other operation keeps Guid.Empty.
        /// </summary>
        private IEnumerable<ProcessingAdAuditEvent> MatchByPropertyGuid(AzureAdChange ev, AzureAdChangeDetail detail)
        {
            var objectGuid = Guid.Empty;
            var operationType = OperationTypeConverter.ConvertToEvent(ev.Action);
            var detailOperationType = OperationTypeConverter.GetOperationByValue(detail);
            if (detailOperationType == MaapiAzureAdOperation.Add)
            {
                objectGuid = detail.CurrentValues.First().ObjectGuid;
            }
            else if (detailOperationType == MaapiAzureAdOperation.Remove)
            {
                objectGuid = detail.PreviousValues.First().ObjectGuid;
            }

            // Clamps at DateTime.MinValue when subtracting the interval would go below it, then
            // converts to UTC.
            var timeWrittenStart = (DateTime.MinValue + m_interval > ev.TimeWrittenInfo.TimeWrittenStart ? DateTime.MinValue : ev.TimeWrittenInfo.TimeWrittenStart - m_interval).ToUniversalTime();
            var timeWritten = ev.TimeWrittenInfo.TimeWritten.ToUniversalTime();
            var eventAuditEventsByPropertyGuid = m_adAuditEventsReader.GetLinkedEvents(
                ev.ObjectGuid,
                objectGuid,
                operationType,
                timeWrittenStart,
                timeWritten,
                false).ToList();

            // If no linked events are found, all Modify events of the object in the same window
            // become the candidates, and the filter below still applies.
            if (!eventAuditEventsByPropertyGuid.Any())
            {
                eventAuditEventsByPropertyGuid = m_adAuditEventsReader.GetEvents(
                    ev.ObjectGuid,
                    MaapiAzureAdOperation.Modify,
                    timeWrittenStart,
                    timeWritten,
                    false).ToList();
            }

            TraceHelper.TraceVerbose(
                $"Found {eventAuditEventsByPropertyGuid.Count()} MAAPI events with {objectGuid}" +
                $" between {DateTimeFunctions.DateTimeToIso8601String(timeWrittenStart)} and {DateTimeFunctions.DateTimeToIso8601String(timeWritten)}" +
                $" {ToShortString(ev)}");
            LogFoundAuditEvents(eventAuditEventsByPropertyGuid);

            var result = new List<ProcessingAdAuditEvent>();
            // Only events whose operation name maps to the same operation as the detail are kept.
            foreach (var eventAuditEvent in eventAuditEventsByPropertyGuid)
            {
                var eventOperationType = OperationTypeConverter.GetOperationTypeByName(eventAuditEvent.Event.Operation);
                if (eventOperationType == detailOperationType)
                {
                    result.Add(eventAuditEvent);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the events for the object and the change's operation within the widened window;
        /// unlike the property-guid lookups it passes true as the reader's last argument.
        /// </summary>
        private IEnumerable<ProcessingAdAuditEvent> MatchByActor(AzureAdChange ev)
        {
            var operationType = OperationTypeConverter.ConvertToEvent(ev.Action);
            // Same clamp against DateTime.MinValue as in MatchByPropertyGuid, converted to UTC two
            // lines below.
            var timeWrittenStart = (DateTime.MinValue + m_interval > ev.TimeWrittenInfo.TimeWrittenStart ? DateTime.MinValue : ev.TimeWrittenInfo.TimeWrittenStart - m_interval);
            var timeWritten = ev.TimeWrittenInfo.TimeWritten.ToUniversalTime();
            timeWrittenStart = timeWrittenStart.ToUniversalTime();

            var auditEvents = new List<ProcessingAdAuditEvent>();
            auditEvents.AddRange(m_adAuditEventsReader.GetEvents(ev.ObjectGuid, operationType, timeWrittenStart, timeWritten, true));

            TraceHelper.TraceVerbose($"Found {auditEvents.Count} MAAPI events by objectGuid and operationType between {DateTimeFunctions.DateTimeToIso8601String(timeWrittenStart)} and {DateTimeFunctions.DateTimeToIso8601String(timeWritten)} {ToShortString(ev)}");

            LogFoundAuditEvents(auditEvents);

            return auditEvents;
        }

        /// <summary>
        /// Unlike the modification lookups, this query has no time window; it uses only the object
        /// guid, the operation and the origination flag.
        /// </summary>
        private IEnumerable<ProcessingAdAuditEvent> MatchAddAndDeleteEvent(AzureAdChange ev, bool originationSupported)
        {
            var operationType = OperationTypeConverter.ConvertToEvent(ev.Action);

            var auditEvents = new List<ProcessingAdAuditEvent>();
            auditEvents.AddRange(m_adAuditEventsReader.GetEvents(ev.ObjectGuid, operationType, originationSupported));

            TraceHelper.TraceVerbose($"Found {auditEvents.Count} MAAPI events by objectGuid and operationType {ToShortString(ev)}");

            LogFoundAuditEvents(auditEvents);

            return auditEvents;
        }

        /// <summary>
        /// Builds the short identification of a change that is appended to trace messages.
        /// </summary>
        private static string ToShortString(AzureAdChange ev)
        {
            return string.Format("ObjectGuid: {0}, Action: {1}", ev.ObjectGuid, ev.Action)
                + string.Format(", details count: {0}, object type: {1}", ev.ChangeDetails.Count, ev.ObjectType);
        }

        private static void LogFoundAuditEvents(IEnumerable<ProcessingAdAuditEvent> auditEvents)
        {
            // Events are only enumerated and formatted when tracing is at Verbose or Debug level.
            if (TraceHelper.TraceLevel == RichTraceLevel.Verbose || TraceHelper.TraceLevel == RichTraceLevel.Debug)
            {
                foreach (var auditEvent in auditEvents)
                {
                    TraceHelper.TraceVerbose("Found AuditRecordID {0}, MAAPI ID {1} type: {2} timestamp: {3} properties count {4}",
                        auditEvent.Id,
                        auditEvent.Event.Id,
                        auditEvent.Event.EventType,
                        DateTimeFunctions.DateTimeToIso8601String(auditEvent.Event.TimeGenerated),
                        auditEvent.Event.Properties.Count);
                }
            }
        }
    }
}
