/*
 * Tracing contract with four severity levels, error, warning, information and verbose, each taking
 * either a finished message or a format string with arguments.
 */
namespace Ellavan.Common.SitLib.Utils
{
    public interface ITraceLogger
    {
        void TraceError(string message);
        void TraceError(string format, params object[] arguments);
        void TraceWarning(string message);
        void TraceWarning(string format, params object[] arguments);
        void TraceInformation(string message);
        void TraceInformation(string format, params object[] arguments);
        void TraceVerbose(string message);
        void TraceVerbose(string format, params object[] arguments);
    }
}
