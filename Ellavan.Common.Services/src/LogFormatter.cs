/*
 * Builds log lines from one shared lookup format with the thread id, current time and message.
 */
using System;
using System.Threading;

internal static class LogFormatter
{
    internal static string FormatLogEntry(string message)
    {
        return string.Format(StringLookup.GetString(-1813135955), Thread.CurrentThread.ManagedThreadId, DateTime.Now, message);
    }

    internal static string FormatLogEntryWithDate(string message)
    {
        DateTime now = DateTime.Now;
        // Pre-formats the time with a second lookup string instead of passing the DateTime itself.
        return string.Format(StringLookup.GetString(-1813135955), Thread.CurrentThread.ManagedThreadId, now.ToString(StringLookup.GetString(-1813135923)), message);
    }
}
