// Written from its callers (TraceCollector, TraceReaderHelper, TraceEventErrors, the event processors and
// buffers), missing from the tree: the library's message and label texts, by the names the code reads.
// Placeholders follow each caller's arguments.
namespace Ellavan.SQLA.EventsLibrary
{
    internal static class Resources
    {
        // TraceCollector
        internal const string TraceRegistred = "Trace {0} registered.";
        internal const string ErrorSetupTrace = "Failed to set up trace {0}: {1}";
        internal const string StartTracesRead = "Reading traces started.";
        internal const string RequestTraceRead = "Reading the traces of instance {0}.";
        internal const string ErrorTraceCollect = "Failed to collect trace events.";
        internal const string ErrorTraceRead = "Failed to read traces: {0}";
        internal const string StopTracesRead = "Reading traces stopped.";
        internal const string TaskCanceled = "The task was cancelled.";
        internal const string UnexceptedExceptionTracesReader = "Unexpected error in the trace reader: {0}";
        internal const string StartTraceConsumer = "Trace event consumer started.";
        internal const string TraceIsNotValid = "Trace {0} is not valid: {1}";
        internal const string ErrorProcessingEvent = "Failed to process a {0} event of trace {1}: {2}";
        internal const string StopTraceConsumer = "Trace event consumer stopped.";

        // TraceReaderHelper
        internal const string SkipTraceDelete = "Trace {0} is already deleted.";
        internal const string FoundedTrace = "Trace {0}: found={1}, status={2}.";
        internal const string TraceFilesDeleted = "Trace {0} deleted.";
        internal const string FailDeleteTrace = "Failed to delete trace {0}: {1}";

        // TraceEventErrors: {0} the trace, {1} the instance.
        internal const string FailedToStartTraceOnInstance = "Failed to start trace {0} on instance {1}.";
        internal const string TraceDailyRollNotSupported = "Trace {0} on instance {1}: daily rollover of trace files is not supported.";
        internal const string ViewTraceError = "Failed to read trace {0} on instance {1}.";
        internal const string FailToViewTraceDbNameIsNull = "Failed to read trace {0} on instance {1}: no database name.";
        internal const string FailToViewTraceDbSchemaIsNull = "Failed to read trace {0} on instance {1}: no schema name.";
        internal const string FailedToReadTraceData = "Failed to read the data of trace {0} on instance {1}.";
        internal const string TraceIsUnsafe = "Trace {0} on instance {1} may lose events.";
        internal const string UnknownErrorId = "Trace {0} on instance {1} reported an unknown error.";
        internal const string KB1058 = "See knowledge base article 1058.";
        internal const string KB1106 = "See knowledge base article 1106.";

        /// <summary>Labels and debug texts of the event processors and buffers.</summary>
        internal static class Traces
        {
            internal const string ERR_BUILD_EVENT = "Failed to build a {0} record from event {1}: {2}";
            internal const string LB_OBJECT = "Database: ";
            internal const string LB_DB = "DB";
            internal const string LB_ID = " ID {0}";
            internal const string LB_UNKNOWN = "unknown";
            internal const string LB_COMMENT = "Comment";
            internal const string LB_OPERATION = "Operation";
            internal const string LB_AGNAME = "Availability group";
            internal const string LB_APPLICATION_NAME = "Application name";
            internal const string S_MS = "{0} ms";
            internal const string S_SEC = "{0} sec";
            internal const string S_MIN = "{0} min";
            internal const string S_NUM_INT = "{0} times within {1}";
            internal const string DBG_SET_TIME = "Event at {0} goes to the set of {1}.";
            internal const string DBG_NEW_EVENT_SET = "New event set at {0} (event set time {1}).";
            internal const string DBG_ADD_EVENT = "Added event ({0}) at {1}.";
            internal const string DBG_EVENT_SET_FOUND = "Event set of {0} found.";
        }

        /// <summary>Trace filter clauses of the logon processors.</summary>
        internal static class SqlTraceColumns
        {
            internal const string DBLogonFilter = "DatabaseID <> {0}";
        }
    }

    internal static class StringFormatExtensions
    {
        /// <summary>string.Format with the text as format.</summary>
        internal static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }

    internal static class Constants
    {
        /// <summary>The file, in each instance's session folder, that keeps the traces' positions and setup.</summary>
        internal const string TraceName = "TraceSessions.xml";

        /// <summary>The notifier id TraceCollector puts on the changes and results it reports.</summary>
        internal const string EventChanger = "EventChanger";

        // Stopping ({0}: the trace id; status 0) and closing ({0}; status 2, which deletes the trace's
        // definition) a server-side trace (TraceReaderHelper.DeleteTrace).
        internal const string DeleteFileTraceTSql = "EXEC sp_trace_setstatus {0}, 0";
        internal const string DeleteEventsTraceTSql = "EXEC sp_trace_setstatus {0}, 2";
        internal const string DeleteFileTraceTSql2 = "";
    }
}
