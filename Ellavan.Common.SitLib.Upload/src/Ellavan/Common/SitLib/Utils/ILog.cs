// Written from its callers (065, 066, 043, 124, 151, 153) and implementers (120 LogAdapter,
// 144 CommonLoggingAdaptor): the interface was lost from this assembly.
using System;

namespace Ellavan.Common.SitLib.Utils
{
    /// <summary>
    /// The library's own logger: a plain message or a format with arguments at each level.
    /// </summary>
    public interface ILog
    {
        void Trace(object message);
        void TraceFormat(string format, params object[] args);
        void TraceFormat(IFormatProvider formatProvider, string format, params object[] args);
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(IFormatProvider formatProvider, string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(IFormatProvider formatProvider, string format, params object[] args);
        void Warn(object message);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(IFormatProvider formatProvider, string format, params object[] args);
        void Error(object message);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args);
        void Fatal(object message);
        void FatalFormat(string format, params object[] args);
        void FatalFormat(IFormatProvider formatProvider, string format, params object[] args);
    }
}
