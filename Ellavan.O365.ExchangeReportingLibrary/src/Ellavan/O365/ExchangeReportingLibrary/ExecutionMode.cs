namespace Ellavan.O365.ExchangeReportingLibrary
{
    /// <summary>
    ///     The execution mode.
    /// </summary>
    public enum ExecutionMode
    {
        /// <summary>
        ///     Reporting mode.
        /// </summary>
        Update = 0,

        /// <summary>
        ///     Refresh mode.
        /// </summary>
        Refresh = 1
    }
}
