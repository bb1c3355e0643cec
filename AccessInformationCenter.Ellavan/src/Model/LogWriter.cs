// Written from its callers (001 EllavanIntegration): the part of the product's
// AccessInformationCenter.Model.LogWriter that this part uses; the Model library is missing from
// the tree. It appends to <CommonApplicationData>\<company>\AccessInformationCenter\<file>.
// LogLevel and Write(LogLevel, ...) are written from their callers in 002 (AccessInformationCenter.Service).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace AccessInformationCenter.Model
{
    public static class LogWriter
    {
        private static readonly object sync = new object();
        private static string logPath;

        public static void Initialize(string fileName, string companyName)
        {
            string directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                companyName,
                "AccessInformationCenter");
            lock (sync)
            {
                logPath = Path.Combine(directory, fileName);
            }
        }

        public enum LogLevel
        {
            Info,
            Error
        }

        /// <summary>
        /// The message is a composite format when arguments are given. An entry that cannot be written
        /// to the file goes to Trace instead.
        /// </summary>
        public static void Write(LogLevel level, string message, params object[] args)
        {
            string text = args == null || args.Length == 0
                ? message
                : string.Format(CultureInfo.InvariantCulture, message, args);
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}",
                DateTime.Now, level, text);
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    File.AppendAllText(logPath, line + Environment.NewLine);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Trace.WriteLine(line, "AccessInformationCenter");
                }
            }
        }

        /// <summary>
        /// An entry that cannot be written to the file goes to Trace instead.
        /// </summary>
        public static void Write(Exception exception)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} Error {1}",
                DateTime.Now, exception);
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    File.AppendAllText(logPath, line + Environment.NewLine);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Trace.WriteLine(line, "AccessInformationCenter");
                }
            }
        }
    }
}
