namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    /// <summary>
    /// Separators of serialized member names and the column names of the parameter and
    /// modified-property rows.
    /// </summary>
    internal static class AdminAuditLogPStrings
    {
        internal const string COMMA = ",";
        internal const string SBRACES = "]";

        internal const string PARAMNAME = "Name";
        internal const string PARAMVALUE = "Value";
        internal const string PARAMOLD = "OriginalValue";
        internal const string PARMANEW = "ModifiedValue";
    }
}
