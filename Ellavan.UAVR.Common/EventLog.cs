// Part of Ellavan.UAVR.Common, missing from the tree and written from its callers (158, 175): the
// records that the UAVR server writes to its event log, one text per record.
using System;
using System.Diagnostics;

namespace Ellavan.UAVR.Common.EventLog
{
    /// <summary>One event-log entry.</summary>
    public class EventRecord
    {
        public EventRecord(int eventId, EventLogEntryType type, string message)
        {
            EventId = eventId;
            Type = type;
            Message = message;
        }

        public int EventId { get; }

        public EventLogEntryType Type { get; }

        public string Message { get; }

        public override string ToString() => $"{Type} {EventId}: {Message}";
    }

    public interface ILogWriter
    {
        void AppendRecord(EventRecord record);
    }

    /// <summary>Writes nothing; stands for a missing log writer.</summary>
    public class EmptyLogWriter : ILogWriter
    {
        public void AppendRecord(EventRecord record)
        {
        }
    }

    /// <summary>The event ids of the UAVR server's records.</summary>
    public static class EventIds
    {
        public const int ServiceStarted = 1000;
        public const int ServiceStopped = 1001;
        public const int CommonError = 2000;
        public const int CommonWarning = 3000;
    }

    /// <summary>Texts of the errors that 158 reports without an item.</summary>
    public static class ErrorIds
    {
        public const string FailedToGetComputers = "Failed to get the computers of the managed object.";
        public const string FailedToGetFilterItem = "Failed to read a filter item of the managed object.";
    }

    /// <summary>
    /// Builds the records: each names the managed object, the audited item and the target computer
    /// that it concerns, as far as they are given, then the message.
    /// </summary>
    public static class EventsHelper
    {
        public static EventRecord GetStartServiceEvent() =>
            new EventRecord(EventIds.ServiceStarted, EventLogEntryType.Information, "The UAVR server service has started.");

        public static EventRecord GetStopServiceEvent() =>
            new EventRecord(EventIds.ServiceStopped, EventLogEntryType.Information, "The UAVR server service has stopped.");

        public static EventRecord GetCommonErrorEvent(string managedObject, string item, string target, string message) =>
            Make(EventIds.CommonError, EventLogEntryType.Error, managedObject, item, target, message);

        public static EventRecord GetCommonErrorWithoutItemEvent(string managedObject, string message) =>
            Make(EventIds.CommonError, EventLogEntryType.Error, managedObject, null, null, message);

        public static EventRecord GetCommonErrorWithoutTargetEvent(string managedObject, string item, string message) =>
            Make(EventIds.CommonError, EventLogEntryType.Error, managedObject, item, null, message);

        public static EventRecord GetCommonWarningEvent(string managedObject, string item, string target, string message) =>
            Make(EventIds.CommonWarning, EventLogEntryType.Warning, managedObject, item, target, message);

        public static EventRecord GetCommonWarningWithoutItemEvent(string managedObject, string message) =>
            Make(EventIds.CommonWarning, EventLogEntryType.Warning, managedObject, null, null, message);

        public static EventRecord GetCommonWarningWithoutMoEvent(string message) =>
            Make(EventIds.CommonWarning, EventLogEntryType.Warning, null, null, null, message);

        static EventRecord Make(int id, EventLogEntryType type, string managedObject, string item, string target, string message)
        {
            var text = string.Empty;
            if (managedObject != null)
                text += "Monitoring plan item: " + managedObject + "\r\n";
            if (item != null)
                text += "Item: " + item + "\r\n";
            if (target != null)
            {
                text += "Computer: " + target + "\r\n";
                message = FillTarget(message, target);
            }
            return new EventRecord(id, type, text + message);
        }

        /// <summary>A message about the computer names it where it holds {0}.</summary>
        static string FillTarget(string message, string target)
        {
            try
            {
                return string.Format(message, target);
            }
            catch (FormatException)
            {
                return message;
            }
        }
    }
}
