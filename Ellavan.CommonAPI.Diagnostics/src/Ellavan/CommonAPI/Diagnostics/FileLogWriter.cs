namespace Ellavan.CommonAPI.Diagnostics
{
    using System;
    using Ellavan.CommonAPI.Diagnostics.TraceLogger;
    using Ellavan.CommonAPI.Interfaces;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// File trace logging.
    /// </summary>
    public class FileLogWriter : LogWriterBase
    {
        /// <summary>
        /// Path to tracing folder.
        /// </summary>
        protected const string TracingFolder = "Tracing";

        /// <summary>
        /// Log file extension.
        /// </summary>
        protected const string LogFileExtension = ".log";

        /// <summary>
        /// Reopenable trace listener instance.
        /// </summary>
        protected readonly ReopenableTraceListener _traceListener;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogWriter"/> class.
        /// </summary>
        /// <param name="folderPath">Main log folder.</param>
        /// <param name="richTraceLevel">Tracing level.</param>
        /// <param name="name">Suffix for log file name.</param>
        public FileLogWriter(string folderPath, RichTraceLevel richTraceLevel, string name)
            : base(richTraceLevel, name)
        {
            // With a null folder the log goes next to the assembly; a null or empty name gives a
            // file named after the assembly alone.
            string logFilePath = this.GetLogFilePath(folderPath, name);

            // The listener must exist before TraceStartInfo runs, because the start banner is
            // written through TraceWriteLine.
            this._traceListener = new ReopenableTraceListener(logFilePath);
            this.EnableDebugOutput = true;

            // Runs from the constructor, so the start info is written through this class's
            // TraceWriteLine override.
            this.TraceStartInfo();
        }

        /// <inheritdoc/>
        public override void TraceWriteLine(string message)
        {
            this._traceListener.WriteLine(message);
            // Flushed on every line so a crash loses no trace that has already been written.
            this._traceListener.Flush();
        }

        /// <summary>
        /// Gets log file path.
        /// </summary>
        /// <param name="folderPath">Main log folder.</param>
        /// <param name="fileNameSuffix">Log file suffix.</param>
        /// <returns>Log file path.</returns>
        protected string GetLogFilePath(string folderPath, string fileNameSuffix)
        {
            Assembly assembly = EnvironmentTraceHelper.GetAssembly();
            string logFileName = GetFileName(fileNameSuffix, assembly);

            if (folderPath == null)
            {
                folderPath = Path.GetDirectoryName(assembly.Location);
            }

            string logPath = Path.Combine(folderPath, TracingFolder);
            // A failure to create the folder is swallowed here; the listener then receives a path
            // whose folder may not exist.
            try
            {
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
            }
            catch (Exception)
            {
            }

            // For example, the suffix "Agent" with assembly Foo.dll gives
            // <folder>\Tracing\Foo_Agent.log.
            return Path.Combine(logPath, logFileName + LogFileExtension);
        }

        private static string GetFileName(string name, Assembly assembly)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Path.GetFileNameWithoutExtension(assembly.Location);
            }
            else
            {
                return Path.GetFileNameWithoutExtension(assembly.Location) + "_" + name;
            }
        }
    }
}
