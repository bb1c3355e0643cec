// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177):
// tracing to the run's log file, and the collector log names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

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
                // The name may hold a subfolder (176's CollectLogs\<name>.log).
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
                var fileListener = new TextWriterTraceListener(Path.Combine(folder, name)) { TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ThreadId };
                Trace.Listeners.Add(fileListener);
                Trace.AutoFlush = true;
                Listeners.Add(id, fileListener);
                return id;
            }
        }

        public static void TraceDebug(string message)
        {
            Trace.WriteLine(message, "Debug");
        }

        public static void TraceVerbose(string message)
        {
            Trace.WriteLine(message, "Verbose");
        }

        public static void TraceError(string message)
        {
            Trace.TraceError(message);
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

        // 176 is started as "<item folder path> <API folder> [switches]" (177's ExternalCollectorRunner).

        /// <summary>The item's folder id: the last name of the first argument's path.</summary>
        public static string GetMapFolderId(string[] args)
        {
            if (args == null || args.Length == 0 || string.IsNullOrEmpty(args[0]))
                throw new ArgumentException("The scope item folder is not given");
            return args[0].Replace('/', '\\').TrimEnd('\\').Split('\\').Last();
        }

        /// <summary>The folder (beside the exe) of the VMware API assemblies: the second argument.</summary>
        public static string GetApiAssembliesFolderName(string[] args)
        {
            if (args == null || args.Length < 2 || string.IsNullOrEmpty(args[1]))
                throw new ArgumentException("The API folder is not given");
            return args[1];
        }

        /// <summary>The run's log under the logs folder: CollectLogs\&lt;GetTraceLogName of the item folder&gt;.log, where 177's cleanup finds it.</summary>
        public static string GetTraceLogName(string[] args, bool collectMode)
        {
            return Path.Combine(Configurations.Host.Constants.Paths.CollectLogs, GetTraceLogName(GetMapFolderId(args), collectMode) + ".log");
        }

        public static void TraceArgs(string[] args)
        {
            Trace.TraceInformation("Arguments: " + (args == null ? "null" : string.Join(" ", args)));
        }
    }
}
