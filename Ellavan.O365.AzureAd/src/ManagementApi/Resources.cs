// Added: missing from the tree; written from its callers in this namespace (the audit log
// processors, path managers and the SQLite event store, as Resources.X): the texts and names of
// the management API collection. A format text has no more placeholders than its fewest-argument
// caller passes.
using System.IO;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal static class Resources
    {
        /// <summary>{0}: tenant folder, {1}: feed folder.</summary>
        public static readonly string AuditLog_Path = Path.Combine("{0}", "{1}");
        public const string Status_File = "Status.xml";
        public const string FileParseError = "The file {0} is not an audit log file.";

        /// <summary>The modified property that tells an account is kept linked to on-premises AD, and its true value.</summary>
        public const string CurrentValue_KeepAzureADUserLinked = "KeepAzureADUserLinked";
        public const string True = "True";

        public const string LogAmendRemove = "Removed the amended audit log file: ";
        public const string LogContentTimeWritten = "Audit log content written at {0}";
        public const string LogContentUrl = "Audit log content: ";
        public const string LogCreateFile = "Created the audit log file {0} with {1} events.";
        public const string LogCreateInitialFile = "Created the initial audit log file {0} up to {1}.";
        public const string LogDeleteTemp = "Deleted the temporary file {0}";
        public const string LogEventAdded = "Event {0} ({1}) added.";
        public const string LogEventFromCache = "Event {0} of {1} was already written.";
        public const string LogEventIgnoredByFilter = "Event {0} ({1}) ignored by the filter.";
        public const string LogParsingError = "Failed to parse the audit log content {0}: {1}";

        internal static class MapiAdErrors
        {
            public const string AddToDbFail = "Failed to add to the audit log database: {0}";
            public const string DbCreatingIndexesFail = "Failed to create the audit log database indexes: {0}";
            public const string DbDisposeFail = "Failed to close the audit log database: {0}";
            public const string DbRollBackFail = "Failed to roll back the audit log database transaction: {0}";
            public const string DbSelectingFail = "Failed to read events from the audit log database: {0}";
            public const string DbSelectingLinkedEventsFail = "Failed to read linked events from the audit log database: {0}";
            public const string DbUpdateFail = "Failed to update the audit log database: {0}";
            public const string FailConnect = "Failed to open the audit log database {0}: {1}";
        }

        internal static class MapiAdMessages
        {
            public const string DataBaseOpenning = "Opening the audit log database {0}";
        }

        internal static class GraphApiExceptionMessages
        {
            public const string TraceRequestBatchingByItemCount = "Sending a batch of {0} requests (batch size {1}).";
            public const string TraceRequestBatchingByTime = "Sending a batch by time at {0}, first request queued at {1}.";
        }
    }
}
