using System;
using System.Globalization;
using System.Threading;

namespace Ellavan.Common.Logger.ObjectModel.MessageFormatting
{
    /// <summary>
    /// Written for the build: one log line with local time, thread id, level and source ahead of the
    /// message. The repository writes lines as they are, so the line break is added here.
    /// </summary>
    public class DefaultMessageFormatter : IMessageFormatter
    {
        public string Format(TraceLevel level, TraceSourceId source, string message)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}{5}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, source, message, Environment.NewLine);
        }
    }

    /// <summary>
    /// Written for the build: the fallback of a listener with no formatter; the message alone on its
    /// line.
    /// </summary>
    public class EmptyMessageFormatter : IMessageFormatter
    {
        public string Format(TraceLevel level, TraceSourceId source, string message)
        {
            return message + Environment.NewLine;
        }
    }
}
