/*
 * Attaches Exchange audit log events to an Azure AD change as subjects, each carrying the
 * initiator, the time and the workload. Match wraps the change in a ChangeContainer and fetches
 * events for the changed object within a time window around when the change was written. It then
 * inserts each event into the container and hands the container to a shared
 * SingleSubjectChangeView, which builds the result. Events are looked up by object path first, and
 * by the Exchange identity only when the path finds none. The operation mapping loaded in the
 * constructor decides which event parameters or operations correspond to which change details or
 * actions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Ellavan.Auditing.Services.Lists;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Exchange;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    /// <summary>
    /// Adds MAAPI Exchange events (change context) to ellavan changes.
    /// </summary>
    internal class DiffQueryToExchangeAuditLogMatcher
    {
        /// <summary>
        /// Loaded once per matcher from the operation mapping resource, and used for every
        /// comparison of change keys with event keys.
        /// </summary>
        private readonly IEqualityContainer opeartionTypeMatchingSchema;

        /// <summary>
        /// Subtracted from TimeWrittenStart to open the search window.
        /// </summary>
        private readonly TimeSpan negativeSearchWindowTimeOffset;

        /// <summary>
        /// Added to TimeWritten to close the search window.
        /// </summary>
        private readonly TimeSpan positiveSearchWindowTimeOffset;

        public DiffQueryToExchangeAuditLogMatcher(TimeSpan negativeSearchWindowTimeOffset, TimeSpan positiveSearchWindowTimeOffset)
        {
            this.opeartionTypeMatchingSchema = EqualityContainerLoader.LoadEqualityContainer(ResourceItems.DiffQueryToExchangeAuditLogOperationMapping);
            this.negativeSearchWindowTimeOffset = negativeSearchWindowTimeOffset;
            this.positiveSearchWindowTimeOffset = positiveSearchWindowTimeOffset;
        }

        /// <summary>
        /// A single view instance is shared by all matchers.
        /// </summary>
        private static readonly SingleSubjectChangeView AggreageteChangeView = new SingleSubjectChangeView();

        public Collection<AzureAdChange> Match(AzureAdChange change, ExchangeAuditLogDatabaseStorage storage)
        {
            var container = new ChangeContainer(change);

            Collection<MaapiExchangeEvent> matchedEvents = this.GetMatchedEvents(change, storage);

            // With no events, the original change is returned alone and does not pass through the
            // view.
            if (!matchedEvents.Any())
            {
                return new Collection<AzureAdChange>() { change };
            }

            foreach (var @event in matchedEvents)
            {
                this.InsertEventAsChangeContext(container, @event);
            }

            return AggreageteChangeView.ApplyView(container);
        }

        private Collection<MaapiExchangeEvent> GetMatchedEvents(AzureAdChange change, ExchangeAuditLogDatabaseStorage storage)
        {
            Collection<MaapiExchangeEvent> matchedEvents = new Collection<MaapiExchangeEvent>();
            TraceHelper.TraceVerbose(string.Format("Searching for exchange audit log event for event GUID {0} MaapiOriginalTimeCreated {1} MaapiEventGenerated {2} ", change.ObjectGuid, DateTimeFunctions.DateTimeToIso8601String(change.TimeWrittenInfo.TimeWrittenStart), DateTimeFunctions.DateTimeToIso8601String(change.TimeWrittenInfo.TimeWritten)));
            // Clamps at DateTime.MinValue so the subtraction cannot go out of range. For example,
            // a start of 10:00 with a 5-minute offset gives 09:55, while a start within 5 minutes
            // of MinValue gives MinValue.
            DateTime fromDate = (DateTime.MinValue + negativeSearchWindowTimeOffset) > change.TimeWrittenInfo.TimeWrittenStart ? DateTime.MinValue : change.TimeWrittenInfo.TimeWrittenStart - negativeSearchWindowTimeOffset;
            DateTime toDate = change.TimeWrittenInfo.TimeWritten + positiveSearchWindowTimeOffset;
            TraceHelper.TraceVerbose(string.Format("maapi search window {0} - {1} ", DateTimeFunctions.DateTimeToIso8601String(fromDate), DateTimeFunctions.DateTimeToIso8601String(toDate)));

            var path = change.ObjectPath.Trim();

            foreach (var fastEvent in storage.GetByObjectId(path, fromDate, toDate))
            {
                matchedEvents.Add(fastEvent);
            }
            TraceHelper.TraceVerbose(string.Format("Exchange audit log search for OBJECT_PATH {0} done, found {1} fast event(s)", path, matchedEvents.Count));

            // The identity fallback runs only when the path search found nothing, so results from
            // the two searches are never mixed.
            if (!matchedEvents.Any() && !string.IsNullOrEmpty(change.ExchangeIdentity))
            {
                // An identity containing "/" is cut at the first '@', so "org/users/alias@domain"
                // becomes "org/users/alias". Any other identity is only trimmed.
                var exchangeIdentityAlias = change.ExchangeIdentity.Contains("/")
                                   ? change.ExchangeIdentity.Split('@').First().TrimStart()
                                   : change.ExchangeIdentity.Trim();

                foreach (var fastEvent in storage.GetByObjectId(exchangeIdentityAlias.Trim(), fromDate, toDate))
                {
                    matchedEvents.Add(fastEvent);
                }
                TraceHelper.TraceVerbose(string.Format("Exchange audit log search for ExchangeIdentityAlias {0} done, found {1} fast event(s)", exchangeIdentityAlias, matchedEvents.Count));
            }

            foreach (var e in matchedEvents)
            {
                TraceHelper.TraceVerbose(string.Format("Matched exchange event: Id {0} ObjectId {1} RecordType {2} CreationTime {3} Parameters count {4} ", e.Id, e.ObjectId, e.RecordType, DateTimeFunctions.DateTimeToIso8601String(e.TimeGenerated), e.Parameters.Count));
            }
            return matchedEvents;
        }

        private void InsertEventAsChangeContext(ChangeContainer container, MaapiExchangeEvent e)
        {
            bool matched = false;
            // For a modification, every detail is compared with every event parameter. Each
            // matching pair adds its own subject, so one event can add several subjects to one
            // detail, or subjects to several details.
            if (container.Change.Item.Action == ActionType.Modify)
            {
                foreach (var detail in container.Details)
                {
                    foreach (var xmlProperty in e.Parameters)
                    {
                        // The key is the object type and the internal property name joined by a
                        // space, for example "User Mobile". It is paired with the event's
                        // operation and parameter name, joined the same way.
                        var key = container.Change.Item.ObjectType + " " + detail.Item.PropertyNameInternal;
                        var maapiKey = e.Operation + " " + xmlProperty.Name;
                        if (this.opeartionTypeMatchingSchema.Equals(key, maapiKey))
                        {
                            detail.Subjects.Add(new Subject
                            {
                                Initiator = e.UserId,
                                ModificationTime = e.TimeGenerated,
                                OriginatingServer = e.Workload
                            });
                            matched = true;
                        }
                    }
                }
            }
            else if ((container.Change.Item.Action == ActionType.Add) || (container.Change.Item.Action == ActionType.Remove))
            {
                // For an add or remove, the key is the object type and the action joined by a dot,
                // for example "User.Add". It is compared with the event's whole operation, and a
                // match puts the subject on the change itself.
                var initKey = string.Format("{0}.{1}", container.Change.Item.ObjectType, container.Change.Item.Action);
                // A null operation is compared as an empty string.
                var operation = e.Operation ?? string.Empty;
                if (this.opeartionTypeMatchingSchema.Equals(initKey, operation))
                {
                    container.Change.Subjects.Add(new Subject
                    {
                        Initiator = e.UserId,
                        ModificationTime = e.TimeGenerated,
                        OriginatingServer = e.Workload
                    });
                    matched = true;
                }
            }
            // Events that match nothing are still traced, and any other action type always falls
            // through to this unmatched case.
            TraceHelper.TraceVerbose(string.Format("Inserted MaapiAuditLogEvent {0}", e.Id) + (matched ? string.Empty : " without matched subjects") + " ");
        }
    }
}
