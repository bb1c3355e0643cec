/*
 * Builds a trace line from the message, the current managed thread id and a local millisecond
 * timestamp.
 */
using System;
using System.Globalization;
using System.Threading;

static class MessageFormatter
{
    internal static string FormatMessage(string o)
    {
        // The placeholders put the thread id first, then the timestamp, then the message text.
        return string.Format(CultureInfo.InvariantCulture, "{1} {2} {0}", o, Thread.CurrentThread.ManagedThreadId, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff"));
    }
}
