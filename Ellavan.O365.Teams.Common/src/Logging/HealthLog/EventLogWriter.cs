/*
 * Writes health events to the Windows Application event log and counts them by level. The
 * constructor starts every level's counter at zero and registers the event source if it is
 * missing. WriteEvent adds the monitoring plan and item names to the event's parameters and
 * applies the task-type rules. It then counts the event and writes it.
 */
using Ellavan.O365.Teams.Common.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ellavan.O365.Teams.Common.Logging.HealthLog
{
    public partial class EventLogWriter : IHealthLog
    {
        private readonly string monitoringPlanName;
        private readonly string itemName;
        private readonly AuditTaskType auditTaskType;

        private readonly EventLog eventLog;
        /// <summary>
        /// Has one entry for each EventLevel, so the increment in WriteEvent never meets a missing
        /// key.
        /// </summary>
        private readonly Dictionary<EventLevel, uint> eventCounters;

        public EventLogWriter(AuditTaskType auditTaskType, string monitoringPlanName = null, string itemName = null)
        {
            this.eventCounters = Enum.GetValues(typeof(EventLevel))
                .Cast<EventLevel>().ToDictionary(level => level, level => (uint)0);
            this.auditTaskType = auditTaskType;
            this.monitoringPlanName = monitoringPlanName;
            this.itemName = itemName;
            this.eventLog = new EventLog(Constants.LogNameApplication) { Source = Constants.SourceNameEllavan };

            CheckEventSource();
        }

        /// <summary>
        /// Returns the live dictionary as a read-only view, so the counts it shows keep changing as
        /// events are written.
        /// </summary>
        public IReadOnlyDictionary<EventLevel, uint> GetLoggedEventsSummary()
        {
            return eventCounters;
        }

        public void WriteEvent(EventInfo eventInfo)
        {
            // Missing names are replaced with the "unspecified" resource text rather than left
            // out, so parameter positions stay fixed.
            string mpn = monitoringPlanName ?? Resources.Unspecified;
            string iname = itemName ?? Resources.Unspecified;

            // Taken before any names are inserted, so the task-type prefix below is applied only
            // when the caller supplied parameters of its own.
            bool hasParameters = eventInfo.Parameters.Count > 0;

            // Insertion happens at index 0, item name first, then plan name, giving [plan, item,
            // ...]. A caller that already passed two parameters is treated as having supplied the
            // item name. Example: CommonErrorEvent("boom") with plan "MP" and no item gives ["MP",
            // unspecified, "boom"].
            if (eventInfo.RequireItemName && eventInfo.Parameters.Count < 2)
            {
                eventInfo.Parameters.Insert(0, iname);
            }

            if (eventInfo.RequireMonitoringPlanName)
            {
                eventInfo.Parameters.Insert(0, mpn);
            }

            if (hasParameters)
            {
                // The last parameter, normally the message, gets the data-collection or
                // data-upload prefix for Sit and SitUpload tasks.
                int lastIndex = eventInfo.Parameters.Count - 1;
                switch (this.auditTaskType)
                {
                    case AuditTaskType.Sit:
                        eventInfo.Parameters[lastIndex] = Resources.StateInTimeDataCollectionPrefix +
                            Constants.Space + eventInfo.Parameters[lastIndex];
                        break;
                    case AuditTaskType.SitUpload:
                        eventInfo.Parameters[lastIndex] = Resources.StateInTimeDataUploadPrefix +
                            Constants.Space + eventInfo.Parameters[lastIndex];
                        break;
                }
            }

            // Counted before the write is attempted, so a failed write is still included in the
            // summary.
            eventCounters[eventInfo.Level]++;

            try
            {
                switch (this.auditTaskType)
                {
                    case AuditTaskType.Activity:
                    case AuditTaskType.Synchronization:
                        // Activity and Synchronization events are written with ids raised by 100,
                        // for example 2002 becomes 2102. The change is stored on the passed
                        // EventInfo itself.
                        eventInfo.Id += 100;
                        break;
                }

                EventInstance eventInstance = new EventInstance(eventInfo.Id, (int)eventInfo.Category, ToEntryType(eventInfo.Level));

                AddMessageParameters(eventInstance, eventInfo.Parameters);

                eventLog.WriteEvent(eventInstance, eventInfo.Parameters.ToArray());
            } catch (Exception e)
            {
                // A failed write is logged and not rethrown, so writing a health event never ends
                // the caller's work.
                Common.Logging.Logger.Error("Couldn't write to event log event: " + eventInfo?.ToString() + " due to the error: " + e.Message);
            }
        }

        public void Dispose()
        {
            eventLog.Dispose();
        }

        private static EventLogEntryType ToEntryType(EventLevel eventLevel)
        {
            switch (eventLevel)
            {
                case EventLevel.Warn:
                    return EventLogEntryType.Warning;
                case EventLevel.Error:
                case EventLevel.Fatal:
                    return EventLogEntryType.Error;
                case EventLevel.Info:
                // Info, and any level not listed above, is written as Information.
                default:
                    return EventLogEntryType.Information;
            }

        }

        /// <summary>
        /// The message and category resource file is looked up in this assembly's directory. If the
        /// check or the registration throws, it is only logged as a warning and construction
        /// carries on.
        /// </summary>
        private static void CheckEventSource()
        {
            try
            {
                if (!EventLog.SourceExists(Constants.SourceNameEllavan))
                {
                    var eventSourceData = new EventSourceCreationData(Constants.SourceNameEllavan, Constants.LogNameApplication);

                    string messageResourceFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Constants.MessageResourceFile);
                    eventSourceData.CategoryResourceFile = messageResourceFile;
                    eventSourceData.MessageResourceFile = messageResourceFile;
                    eventSourceData.CategoryCount = 1;

                    EventLog.CreateEventSource(eventSourceData);

                }
            }
            catch (Exception e)
            {
                Logger.Warning(
                    Resources.EventLogWriterCantCreateEventSource + e.Message + Environment.NewLine +
                    Resources.EventLogWriterLogsMayNotBeCorrectlyWritten);
            }
        }
    }
}
