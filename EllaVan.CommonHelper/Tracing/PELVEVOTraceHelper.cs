// Part of EllaVan.CommonHelper, missing from the tree and written from its callers (031, 097).
using System.Diagnostics;

namespace EllaVan.CommonHelper.Tracing
{
    public static class PELVEVOTraceHelper
    {
        private const string ListenerName = "PELVEVO";

        /// <summary>
        /// Sends the process's Trace output to the named file, or to the error stream when no file is
        /// named. A second call adds nothing.
        /// </summary>
        public static void InitTracing(string traceFileName)
        {
            lock (Trace.Listeners)
            {
                if (Trace.Listeners[ListenerName] != null)
                    return;
                TraceListener listener = string.IsNullOrEmpty(traceFileName)
                    ? (TraceListener)new ConsoleTraceListener(true)
                    : new TextWriterTraceListener(traceFileName);
                listener.Name = ListenerName;
                Trace.Listeners.Add(listener);
                Trace.AutoFlush = true;
            }
        }
    }

    public static class TraceHelper
    {
        public static void TraceVerbose(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args), "Verbose");
        }
    }
}
