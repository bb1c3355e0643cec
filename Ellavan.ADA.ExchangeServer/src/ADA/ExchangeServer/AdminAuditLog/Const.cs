namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    /// <summary>
    /// Property names of an admin audit log entry and the UTC format its run date is stored in.
    /// </summary>
    internal static class Const
    {
        /// <summary>
        /// The form the collector's own notes use; AdminAuditLogEvent.RunDate reads it back as UTC.
        /// </summary>
        internal const string EventDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

        internal static class EventProps
        {
            internal const string Cmdlet = "CmdletName";
            internal const string RunDate = "RunDate";
            internal const string ExternalAccess = "ExternalAccess";
            internal const string ObjectModified = "ObjectModified";
            internal const string OriginatingServer = "OriginatingServer";
            internal const string Succeeded = "Succeeded";
            internal const string Identity = "Identity";
            internal const string Error = "Error";
            internal const string Caller = "Caller";
        }
    }
}
