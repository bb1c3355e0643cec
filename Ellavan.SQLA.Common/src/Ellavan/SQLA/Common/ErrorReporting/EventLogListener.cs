namespace Ellavan.SQLA.Common.ErrorReporting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Ellavan.SQLA.Common.ErrorReporting.Common;

    /// <summary>
    /// Event listener class that writes event to local EventLog.
    /// </summary>
    public class EventLogListener : IEventListener
    {
        private readonly EventLog eventLog;
        private readonly int taskCategoryId = 1;
        private readonly IEventMessageFactory messageFactory;

        /// <summary>
        /// Creates instance of <c>EventLogListener</c> class.
        /// </summary>
        /// <param name="messageFactory"><c>IEventMessageFactory</c> receiver.</param>
        public EventLogListener(IEventMessageFactory messageFactory)
        {
            if (messageFactory == null)
                throw new ArgumentNullException(nameof(messageFactory));

            this.messageFactory = messageFactory;
            // Creating the EventLog object does not create the log or register the source; writing
            // fails later if the source is not registered.
            eventLog = new EventLog("Ellavan Auditor")
            {
                Source = "Ellavan Auditor Client",
            };
        }

        /// <summary>
        /// Writes event to EventLog.
        /// </summary>
        public void WriteEvent(Event @event)
        {
            try
            {
                // The LORVERA ID becomes the event log instance ID, so the message resource for that
                // ID decides how the parameters below are placed.
                var eventInstance = new EventInstance((long)@event.LorveraEventId, taskCategoryId, GetLogEntryType(@event.Type));
                // The parameter order is a contract with the message resource: the managed object
                // is always first, and the target is present only when it is not empty.
                var param = GetEvenParamerters(@event);

                eventLog.WriteEvent(eventInstance, param);
            }
            catch (Exception ex)
            {
                // Failures are traced and swallowed so that reporting an event can never break the
                // caller.
                Trace.TraceError($"Failed to write event to local EventLog, error: {ex}");
            }
        }

        /// <summary>
        /// Returns <c>EventLogEntryType</c> according to specified <c>EventType</c>.
        /// </summary>
        private EventLogEntryType GetLogEntryType(EventType type)
        {
            switch (type)
            {
                case EventType.Information:
                    return EventLogEntryType.Information;
                case EventType.Warning:
                    return EventLogEntryType.Warning;
                case EventType.Error:
                    return EventLogEntryType.Error;
                default:
                    // Unknown event types are logged as Information rather than rejected.
                    return EventLogEntryType.Information;
            }
        }

        /// <summary>
        /// Returns parameters for EventLog event.
        /// </summary>
        private object[] GetEvenParamerters(Event @event)
        {
            var list = new List<object>();
            if (!string.IsNullOrEmpty(@event.ManagedObject))
            {
                list.Add(@event.ManagedObject);
            }
            else
            {
                // A placeholder keeps the first insertion slot filled when there is no managed
                // object.
                list.Add("[N/A]");
            }

            if (!string.IsNullOrEmpty(@event.Target))
                list.Add(@event.Target);

            // The message text is always the last parameter.
            list.Add(messageFactory.GetEventText(@event.SqlaEventId, @event.Parameters));

            return list.ToArray();
        }
    }
}
