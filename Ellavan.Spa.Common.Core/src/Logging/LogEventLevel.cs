namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// Ordered by severity. None is 0, and values from Info (3) upward reach the event log.
    /// </summary>
    public enum LogEventLevel
    {
        None = 0,
        Trace = 1,
        Debug = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Fatal = 6,
        // The names the SIT status code (143, 147) uses for the same levels: Navigation for no
        // status, Verbose for the lowest logged level.
        Navigation = None,
        Verbose = Trace,
        Warning = Warn,
        Critical = Fatal
    }
}
