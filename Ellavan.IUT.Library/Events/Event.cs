// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): an event the tracker reports through the IEventWriter its program hands in.
using System;
using System.Diagnostics;

namespace Ellavan.IUT.Library.Events
{
    public interface IEventWriter
    {
        void WriteEvent(Event e);
    }

    public class Event
    {
        public EventLogEntryType EntryType { get; private set; }

        /// <summary>The managed object the event is about.</summary>
        public string Target { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        public static Event GetTargetWarningEvent(string target, string message, Exception ex)
        {
            return new Event { EntryType = EventLogEntryType.Warning, Target = target, Message = message, Exception = ex };
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}] {2}{3}", EntryType, Target, Message, Exception == null ? string.Empty : ": " + Exception.Message);
        }
    }
}
