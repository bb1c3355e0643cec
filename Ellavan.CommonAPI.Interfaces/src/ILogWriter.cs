/*
 * Defines a trace verbosity scale and a log writer whose level can be read and changed, with one
 * trace method per severity.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    /// <summary>
    /// Values rise with verbosity from Off (0) to Debug (5), so levels can be compared numerically.
    /// </summary>
    public enum RichTraceLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
        Debug = 5
    }
        
    public interface ILogWriter
    {
        RichTraceLevel LogTraceLevel
        {
            get;
            set;
        }

        void TraceInformation(string message);

        void TraceInformation(string format, params object[] args);

        void TraceError(string message);

        void TraceVerbose(string message);

        void TraceDebug(string message);

        void TraceWarning(string message);

        void TraceWriteLine(string message);
    }
}
