/*
 * Declares a trace logger with four severity levels (error, warning, information and verbose),
 * each offered both as a plain message overload and as a format string overload taking params
 * arguments.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Common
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
