namespace Ellavan.NOMBA.ExchangeWorker.PowershellConnections
{
    /// <summary>
    /// The commands that import the worker's own PowerShell modules into an opened Exchange session.
    /// The module files sit beside the executable.
    /// </summary>
    internal static class Constants
    {
        internal const string SingleQuote = "'";
        internal const string ImportCmdlet = "Import-Module";
        internal const string PruningCmdletName = "Pruning.psm1";
        internal const string MoveCopyCmdletName = "MoveCopy.psm1";
        /// <summary>The pruning module is imported into the global scope of the session.</summary>
        internal const string InPruningSession = " -Global";
        internal const string TraceStringFormat = "Executing command:";
    }
}
