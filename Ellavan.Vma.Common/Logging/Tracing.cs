// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177):
// tracing to the run's log file, and the collector log names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Ellavan.Vma.Common.Logging
{
    public static class TraceHelper
    {
        private static readonly Dictionary<Guid, TraceListener> Listeners = new Dictionary<Guid, TraceListener>();

        /// <summary>
        /// Sends the trace to folder\fileName ("{pid:d5}" in the name becomes the process id, e.g.
        /// 00042) in place of the file set up before; null for either clears the file tracing.
        /// </summary>
        public static Guid InitTracing(string folder, string fileName)
        {
            lock (Listeners)
            {
                foreach (var listener in Listeners.Values)
                {
                    Trace.Listeners.Remove(listener);
                    listener.Dispose();
                }
                Listeners.Clear();

                var id = Guid.NewGuid();
                if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
                    return id;

                Directory.CreateDirectory(folder);
                string name = fileName.Replace("{pid:d5}", Process.GetCurrentProcess().Id.ToString("d5"));
                var fileListener = new TextWriterTraceListener(Path.Combine(folder, name)) { TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ThreadId };
                Trace.Listeners.Add(fileListener);
                Trace.AutoFlush = true;
                Listeners.Add(id, fileListener);
                return id;
            }
        }
    }

    /// <summary>Traces the start and the end (with its duration) of a named step.</summary>
    public sealed class TraceScope : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public TraceScope(string name)
        {
            _name = name;
            Trace.TraceInformation($"{_name}: started");
        }

        public void Dispose()
        {
            Trace.TraceInformation($"{_name}: finished in {_watch.Elapsed}");
        }
    }

    public static class Messages
    {
        public const string lg_taskFailedWithException = "The collection task for '{0}' failed with exception: {1}";
    }

    public static class CmdLineParser
    {
        /// <summary>The trace log name of a collector run on the scope item folder, e.g. "Collect_abc".</summary>
        public static string GetTraceLogName(string folderName, bool collectMode)
        {
            return (collectMode ? "Collector_" : "Collect_") + folderName;
        }
    }
}
