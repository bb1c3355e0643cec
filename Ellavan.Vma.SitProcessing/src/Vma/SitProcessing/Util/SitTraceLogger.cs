/*
 * Adapts the ITraceLogger interface to the static Logger, forwarding each message at the same
 * severity.
 */
using Ellavan.Common.Logger.Client;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Vma.SitProcessing.Util
{
    public class SitTraceLogger : ITraceLogger
    {
        public void TraceError(string message)
        {
            Logger.TraceError(message);
        }
        /// <summary>
        /// The format overloads expand the message with string.Format before forwarding, so a
        /// placeholder index beyond the supplied arguments throws FormatException here rather than
        /// inside Logger.
        /// </summary>
        public void TraceError(string format, params object[] arguments)
        {
            Logger.TraceError(string.Format(format, arguments));
        }

        public void TraceWarning(string message)
        {
            Logger.TraceWarning(message);
        }
        public void TraceWarning(string format, params object[] arguments)
        {
            Logger.TraceWarning(string.Format(format, arguments));
        }

        /// <summary>
        /// Each plain-message overload passes its text through unformatted, so braces in it need no
        /// escaping.
        /// </summary>
        public void TraceInformation(string message)
        {
            Logger.TraceInformation(message);
        }
        public void TraceInformation(string format, params object[] arguments)
        {
            Logger.TraceInformation(string.Format(format, arguments));
        }

        public void TraceVerbose(string message)
        {
            Logger.TraceVerbose(message);
        }
        public void TraceVerbose(string format, params object[] arguments)
        {
            Logger.TraceVerbose(string.Format(format, arguments));
        }
    }
}
