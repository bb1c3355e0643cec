/*
 * Adapts ITracer to ITraceLogger, mapping error, warning, information and verbose to Error,
 * Warning, Info and Debug. The format overloads build the text with string.Format before passing
 * it on. A malformed format or too few arguments therefore throws FormatException to the caller.
 */
using System;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Database
{
    public class TraceLoggerAdapterOfTracer : ITraceLogger
    {
        private readonly ITracer tracer;

        public TraceLoggerAdapterOfTracer(ITracer tracer)
        {
            // A null tracer is rejected here, so the trace methods need no null check.
            this.tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
        }

        public void TraceError(string message)
        {
            this.tracer.Error(message);
        }

        public void TraceError(string format, params object[] arguments)
        {
            this.tracer.Error(string.Format(format, arguments));
        }

        public void TraceWarning(string message)
        {
            this.tracer.Warning(message);
        }

        public void TraceWarning(string format, params object[] arguments)
        {
            this.tracer.Warning(string.Format(format, arguments));
        }

        public void TraceInformation(string message)
        {
            this.tracer.Info(message);
        }

        public void TraceInformation(string format, params object[] arguments)
        {
            this.tracer.Info(string.Format(format, arguments));
        }

        /// <summary>
        /// There is no separate verbose level on the tracer, so verbose goes to Debug.
        /// </summary>
        public void TraceVerbose(string message)
        {
            this.tracer.Debug(message);
        }

        public void TraceVerbose(string format, params object[] arguments)
        {
            this.tracer.Debug(string.Format(format, arguments));
        }
    }
}
