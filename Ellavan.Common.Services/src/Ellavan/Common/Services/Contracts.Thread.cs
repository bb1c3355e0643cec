/*
 * Trace verbosity levels from Off (0) to Debug (5); a higher value lets more messages through.
 */
using System.Collections.Concurrent;


namespace Ellavan.Common.Services
{
    public enum RichTraceLevel
    {
        Off,
        Error,
        Warning,
        Info,
        Verbose,
        Debug
    }
}
