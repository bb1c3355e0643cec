namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Texts of the audit log messages and the separator in prefixed cmdlet names.
    /// </summary>
    internal static class CmdletStrings
    {
        internal const string Tilda = "~";

        internal const string InvalidExchangeAuditLogEventFileName = "The name of the Exchange audit log event file is not valid: {0}";

        internal const string EWMSG_ADMINLOG_COLLECTION_FAILED_FORMAT = "Collection of admin audit log events failed: {0}";
    }
}
