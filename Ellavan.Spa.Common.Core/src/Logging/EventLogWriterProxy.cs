/*
 * Throttles event log writes before they reach a wrapped writer. An event is keyed by its id
 * together with its parameters compared ordinally. It is forwarded the first time it is seen, and
 * after that only once more than the throttling interval has passed since it was last forwarded. A
 * zero interval turns throttling off, and writing the reset event id clears every remembered time
 * first. The remembered times live in a dictionary guarded by syncRoot and are removed only by
 * Reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.Spa.Common.Core.Logging
{
    public class EventLogWriterProxy : IEventLogWriter
    {
        public EventLogWriterProxy(
            TimeSpan throttlingInterval,
            long resetEventId,
            IEventLogWriter logWriter)
        {
            if (logWriter == null) throw new ArgumentNullException(nameof(logWriter));

            this.throttlingInterval = throttlingInterval;
            this.resetEventId = resetEventId;
            target = logWriter;
        }

        /// <summary>
        /// After clearing, the next write of any event is forwarded.
        /// </summary>
        public void Reset()
        {
            lock (syncRoot)
            {
                eventTimes.Clear();
            }
        }

        /// <summary>
        /// The proxy owns the wrapped writer and disposes it.
        /// </summary>
        public void Dispose()
        {
            target.Dispose();
        }
        public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
        {
            // Suppressed events are dropped without any signal to the caller.
            if (ShouldWriteEvent(id, parameters))
                target.WriteEvent(id, category, type, parameters);
        }

        private sealed class EventWriteCandidate : IEquatable<EventWriteCandidate>
        {
            private readonly long eventId;
            private readonly string[] eventParameters;

            public EventWriteCandidate(long eventId, string[] eventParameters)
            {
                this.eventId = eventId;
                this.eventParameters = eventParameters;
            }


            public bool Equals(EventWriteCandidate other)
            {
                if (other == null) return false;

                // A null parameter array matches only another null, so it differs from an empty
                // array.
                return
                    eventId.Equals(other.eventId) &&
                    (eventParameters == null && other.eventParameters == null
                     ||
                     eventParameters != null && other.eventParameters != null &&
                     eventParameters.SequenceEqual(other.eventParameters, StringComparer.Ordinal))
                        ;
            }

            public override int GetHashCode()
            {
                // Null parameters contribute zero, in step with Equals treating two null arrays as
                // equal.
                var result =
                    eventId.GetHashCode() ^
                    (eventParameters?.GetHashCodeForAllElements() ?? 0);
                return result;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;

                var other = obj as EventWriteCandidate;
                if (other != null)
                    return Equals(other);

                return false;
            }

            public static bool operator ==(EventWriteCandidate first, EventWriteCandidate second)
            {
                // The static object.Equals returns true here only when both are null.
                if ((object)first == null || (object)second == null)
                    return Equals(first, second);

                return first.Equals(second);
            }

            public static bool operator !=(EventWriteCandidate first, EventWriteCandidate second)
            {
                if ((object)first == null || (object)second == null)
                    return !Equals(first, second);

                return
                    !first.Equals(second);
            }
        }
        private readonly IEventLogWriter target;
        private readonly TimeSpan throttlingInterval;
        private readonly long resetEventId;
        private readonly Dictionary<EventWriteCandidate, DateTime> eventTimes = new Dictionary<EventWriteCandidate, DateTime>();
        private readonly object syncRoot = new object();

        private bool ShouldWriteEvent(long eventId, string[] eventParameters)
        {
            if (throttlingInterval == TimeSpan.Zero)
                return true; // no throttling
            // Since this event's remembered time is cleared too, the reset event itself is then
            // treated as new and forwarded.
            if (eventId == resetEventId)
            {
                Reset();
            }
            var unit = new EventWriteCandidate(eventId, eventParameters);
            var now = DateTime.UtcNow;
            lock (syncRoot)
            {
                if (eventTimes.ContainsKey(unit))
                {
                    // check expired only if event id are equal
                    if (now - eventTimes[unit] > throttlingInterval)
                    {
                        eventTimes[unit] = now;
                        return true;
                    }
                    return false;
                }
                eventTimes.Add(unit, now);
                return true;
            }
        }

    }
}
