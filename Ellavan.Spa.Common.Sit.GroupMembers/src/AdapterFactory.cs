/*
 * Adapts a Common.Logging logger to the Ellavan.Common.SitLib.Utils.ILog interface, so code
 * written against that interface can write to a Common.Logging logger. The factory wraps the given
 * logger, and each adapter method passes its arguments unchanged to the same-named method on the
 * wrapped logger.
 */
using System;

namespace Ellavan.Spa.Common.Sit.GroupMembers
{
    public static class AdapterFactory
    {
        /// <summary>
        /// Each call builds a new adapter with nothing cached, so two calls on one logger give two
        /// wrappers that write to the same logger.
        /// </summary>
        public static Ellavan.Common.SitLib.Utils.ILog Create(global::Common.Logging.ILog ilog)
        {
            return new CommonLoggingAdaptor(ilog);
        }
    }

    /// <summary>
    /// With no access modifier the class is internal, so callers outside the assembly reach it only
    /// through Create.
    /// </summary>
    class CommonLoggingAdaptor : Ellavan.Common.SitLib.Utils.ILog
    {
        /// <summary>
        /// Every forwarding method reads this field, and subclasses can reach it because it is
        /// protected.
        /// </summary>
        protected global::Common.Logging.ILog ilog;

        /// <summary>
        /// The logger is stored without a null check, so a null logger fails with
        /// NullReferenceException only when a log method is first called.
        /// </summary>
        public CommonLoggingAdaptor(global::Common.Logging.ILog ilog)
        {
            this.ilog = ilog;
        }

        public void Debug(object message)
        {
            ilog.Debug(message);
        }

        /// <summary>
        /// The args array is passed on as one array, not wrapped again, and the wrapped logger does
        /// the formatting.
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            ilog.DebugFormat(format, args);
        }

        public void DebugFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            ilog.DebugFormat(formatProvider, format, args);
        }

        public void Error(object message)
        {
            ilog.Error(message);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            ilog.ErrorFormat(format, args);
        }

        public void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            ilog.ErrorFormat(formatProvider, format, args);
        }

        public void Fatal(object message)
        {
            ilog.Fatal(message);
        }

        public void FatalFormat(string format, params object[] args)
        {
            ilog.FatalFormat(format, args);
        }

        public void FatalFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            ilog.FatalFormat(formatProvider, format, args);
        }

        public void Info(object message)
        {
            ilog.Info(message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            ilog.InfoFormat(format, args);
        }

        public void InfoFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            ilog.InfoFormat(formatProvider, format, args);
        }

        public void Trace(object message)
        {
            ilog.Trace(message);
        }

        public void TraceFormat(string format, params object[] args)
        {
            ilog.TraceFormat(format, args);
        }

        public void TraceFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            ilog.TraceFormat(formatProvider, format, args);
        }

        public void Warn(object message)
        {
            ilog.Warn(message);
        }

        public void WarnFormat(string format, params object[] args)
        {
            ilog.WarnFormat(format, args);
        }

        public void WarnFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            ilog.WarnFormat(formatProvider, format, args);
        }
    }

}
