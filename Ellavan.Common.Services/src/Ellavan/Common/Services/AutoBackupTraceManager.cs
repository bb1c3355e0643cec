/*
 * Sets up process-wide tracing into a rotating file. InitTracing picks an assembly and builds a
 * file name prefix from its file name plus an optional suffix. It chooses a Tracing subfolder
 * under the given folder or under the assembly's own directory, and registers a
 * RotatingFileTraceListener backed by AutoBackupTraceFilesManager in Trace.Listeners. It then
 * writes an environment banner through the new listener. The listener is kept in a static field so
 * that UpdateTraceParams can hand it settings later, which requires InitTracing to have run first.
 */
using Ellavan.Common.Services.Tracing;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Ellavan.Common.Services
{
    public static class AutoBackupTraceManager
    {
        static RotatingFileTraceListener _autoBackupTrace;
        public const string TracingFolder = "Tracing";

        /// <summary>
        /// Prefers the process entry assembly, which is null when there is no managed entry point,
        /// and falls back to the calling or executing assembly.
        /// </summary>
        private static Assembly GetExecutingOrEntryOrCallingAssembly()
        {
            var assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
                assembly = Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly();

            return assembly;
        }

        public static void InitTracing()
        {
            // Resolves to the two-string overload, so both the folder and the suffix fall back to
            // their defaults.
            InitTracing(null, null);
        }

        public static void InitTracing(string folderPath)
        {
            InitTracing(folderPath, null, GetExecutingOrEntryOrCallingAssembly());
        }

        public static void InitTracing(string folderPath, string fileNameSuffix)
        {

            InitTracing(folderPath, fileNameSuffix, GetExecutingOrEntryOrCallingAssembly());
        }

        /// <summary>
        /// Example: an assembly "Tool.exe" in /opt/app with suffix "svc" and no folder gives the
        /// prefix "Tool_svc" and the directory /opt/app/Tracing.
        /// </summary>
        private static void InitTracing(string folderPath, string fileNameSuffix, Assembly executingAssembly)
        {
            var suffix = fileNameSuffix;
            string fileNamePrefix;
            //no suffix
            if (String.IsNullOrEmpty(suffix))
                fileNamePrefix = Path.GetFileNameWithoutExtension(executingAssembly.Location);
            //suffix 
            else
                fileNamePrefix = Path.GetFileNameWithoutExtension(executingAssembly.Location) + "_" + suffix;

            //path - 1st, try to set by user, 2nd - path to assemby path

            var folder = folderPath;
            if (String.IsNullOrEmpty(folder))
                folder = Path.GetDirectoryName(executingAssembly.Location);


            var dirPath = Path.Combine(folder, TracingFolder);

            // A failed directory creation is swallowed, and the listener is still built for that
            // path.
            try
            {
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
            }
            catch (Exception)
            {
                //can not create dir
            }

            // Each call registers another listener and replaces the stored one, while earlier
            // listeners stay in Trace.Listeners.
            var mgr = new AutoBackupTraceFilesManager(dirPath, fileNamePrefix);
            _autoBackupTrace = new RotatingFileTraceListener(dirPath, mgr);
            AddTraceListener(_autoBackupTrace);

            WritingEnvironmentInformation(executingAssembly);

        }

        public static void UpdateTraceParams(TracingSettingsLoader settingsLoader)
        {
            // Throws NullReferenceException if no InitTracing overload has run yet.
            _autoBackupTrace.SetSettingsLoader(settingsLoader);
        }

        private static void AddTraceListener(TraceListener newTrace)
        {
            try
            {
                Trace.Listeners.Add(newTrace);
                // AutoFlush makes every trace write reach the file at once.
                Trace.AutoFlush = true;
            }
            catch (Exception ex)
            {
                // The failure is reported through Trace itself, so it reaches only listeners that
                // are already registered.
                var errMessage = "Cant add trace listener = " + ex.ToString();
                Trace.TraceError(errMessage);

            }

        }

        /// <summary>
        /// Runs after the listener is added, so the banner lands at the start of the new output;
        /// any error is traced rather than thrown.
        /// </summary>
        private static void WritingEnvironmentInformation(Assembly executingAssembly)
        {
            try
            {
                //writing environment information
                var header = new string('=', 200);
                Trace.TraceInformation(header);
                var mssge = "Environment Information : ";
                Trace.TraceInformation(mssge);
                var footer = new string('=', 200);
                Trace.TraceInformation(footer);

                EnvironmentTraceHelper.TraceEnvironmentInformation(executingAssembly);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error during trace enviropment - " + ex.ToString());
            }
        }

    }

}
