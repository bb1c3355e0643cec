/*
 * Forwards each ITraceLogger call to a Common.Logging ILog at the matching level. Error goes to
 * Error, Information to Info, Verbose to Trace and Warning to Warn. The format overloads go to the
 * ILog Format methods.
 */
using System;
using Common.Logging;
using Ellavan.Spa.Common.Sit.Deprecated.Common;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    internal class TraceLoggerAdapter : ITraceLogger
    {
        private readonly ILog log;

        public TraceLoggerAdapter(ILog _log)
        {
            // The logger is checked once here, so none of the trace methods need their own null
            // check.
            if (_log == null)
            {
                throw new ArgumentNullException(nameof(_log));
            }

            log = _log;
        }

        public void TraceError(String str)
        {
            this.log.Error(str);
        }

        public void TraceError(String format, params object[] args)
        {
            this.log.ErrorFormat(format, args);
        }

        public void TraceInformation(String str)
        {
            this.log.Info(str);
        }

        public void TraceInformation(String format, params object[] args)
        {
            this.log.InfoFormat(format, args);
        }

        /// <summary>
        /// Verbose maps to the ILog Trace level, which is the lowest level ILog offers.
        /// </summary>
        public void TraceVerbose(String str)
        {
            this.log.Trace(str);
        }

        public void TraceVerbose(String format, params object[] args)
        {
            this.log.TraceFormat(format, args);
        }

        public void TraceWarning(String str)
        {
            this.log.Warn(str);
        }

        public void TraceWarning(String format, params object[] args)
        {
            this.log.WarnFormat(format, args);
        }
    }
}
