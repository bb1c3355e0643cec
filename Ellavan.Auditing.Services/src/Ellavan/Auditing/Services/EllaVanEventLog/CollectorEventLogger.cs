/*
 * Writes system health events for one managed object: a start event, one event per accepted
 * record, and a completion event whose severity reflects the worst record status seen. A record
 * must pass the record filter to be logged. It is then mapped to an error or info event, with or
 * without a location. Every event, including start and stop, must also pass the event filter
 * before it reaches SystemHealthEventLogger. Call LogStop after the records are logged, because
 * the completion event is chosen from the status gathered so far. Both GetRecords overloads return
 * new empty lists, because nothing is stored.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Auditing.Services.EllaVanEventLog
{
    public class CollectorEventLogger : ICollectorEventLogger
    {
        public const string CommonScopeGuid = "a3a7b447-337a-4254-917c-06cb684897a2";
        private readonly string managedObject;
        private readonly string logSource;
        private readonly Func<ServiceRecord, bool> filter;
        private readonly Func<SystemHealthLogEvents, bool> filterEvents;
        /// <summary>
        /// Highest record status seen so far, starting at Information; it only rises, and LogStop
        /// turns it into the completion event.
        /// </summary>
        private Status status;

        public CollectorEventLogger(string managedObject, string logSource, Func<ServiceRecord, bool> filter, Func<SystemHealthLogEvents, bool> filterEvents)
        {
            this.managedObject = managedObject;
            this.logSource = logSource;
            this.filter = filter;
            this.filterEvents = filterEvents;
            this.status = Status.Information;
        }

        /// <summary>
        /// Warning gives the warning event, Error and CriticalError give the error event, and any
        /// other status, including the initial Information, gives success.
        /// </summary>
        private SystemHealthLogEvents GetCompleteEvent()
        {
            SystemHealthLogEvents ev = SystemHealthLogEvents.evCompleteMOSuccess;
            switch (status)
            {
                case Status.Warning:
                    ev = SystemHealthLogEvents.evCompleteMOWarning;
                    break;
                case Status.Error:
                case Status.CriticalError:
                    ev = SystemHealthLogEvents.evCompleteMOError;
                    break;
                default:
                    ev = SystemHealthLogEvents.evCompleteMOSuccess;
                    break;
            }

            return ev;
        }

        private void Log(string logSource, SystemHealthLogEvents ev, params string[] arParameters)
        {
            // An event rejected by the event filter is dropped without a trace, whether it is a
            // start, stop or record event.
            if (!filterEvents(ev))
                return;

            SystemHealthEventLogger.WriteEvent(logSource, ev, arParameters);
        }

        public void LogStart()
        {
            Log(logSource, SystemHealthLogEvents.evStartMO, managedObject);
        }

        public void LogStop()
        {
            Log(logSource, GetCompleteEvent(), managedObject);
        }

        public void LogRecord(ServiceRecord record)
        {
            // A record rejected here is neither logged nor counted toward the completion status.
            if (!filter(record))
                return;

            var message = record.Message;
            SystemHealthLogEvents ev;
            // Only Error and CriticalError use error events, so a Warning with a null location
            // logs evGeneralInfo, while an Error at location "X" logs evLocationError.
            if (record.Status == Status.Error || record.Status == Status.CriticalError)
            {
                ev = record.Location == null
                    ? SystemHealthLogEvents.evGeneralError
                    : SystemHealthLogEvents.evLocationError;
            }
            else
            {
                ev = record.Location == null
                    ? SystemHealthLogEvents.evGeneralInfo
                    : SystemHealthLogEvents.evLocationInfo;
            }
            // This changes the caller's record, and it runs after the event is chosen so that
            // choice still sees the original null.
            record.Location = record.Location ?? "General";
            var arParams = new[] {managedObject, record.Location, message};
            
            Log(logSource, ev, arParams);
            // Status rises even when the event filter dropped the event, so a filtered error still
            // makes LogStop report an error completion.
            UpdateStatus(record.Status);
        }

        public void UpdateStatus(Status ServiceRecordStatus)
        {
            // Compares by the enum's order, so a later lower-severity record never lowers a status
            // already raised.
            if (ServiceRecordStatus > status) status = ServiceRecordStatus;
        }

        public void LogRecords(IEnumerable<ServiceRecord> records)
        {
            foreach (var record in records)
            {
                LogRecord(record);
            }
        }

        public IEnumerable<ServiceRecord> GetRecords()
        {
            return new List<ServiceRecord>();
        }

        public IEnumerable<ServiceRecord> GetRecords(Func<ServiceRecord, bool> filter)
        {
            return new List<ServiceRecord>();
        }
    }
}
