/*
 * Builds ProcessStartInfo objects that launch the current process's executable again, with the
 * container id and scope item id as its first two quoted arguments. These can be followed by a
 * Validate flag, a status file path or a list of extra arguments. Extra arguments pass through
 * EscapeArgument so each one survives Windows command-line parsing as a single argument.
 * CreateProcess only configures the Process and does not start it.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ellavan.Auditing.Workflow
{
    public static class ContainerWorkflowExecutionHelper
    {
        static string Validate = "Validate";

        #region Process Helpers
        public static Process CreateProcess(Guid containerId, Guid scopeItemId)
        {
            Process containerProcess = new Process();
            containerProcess.StartInfo = CreateProcessStartInfo(containerId, scopeItemId);
            return containerProcess;
        }

        public static ProcessStartInfo CreateProcessStartInfo(Guid containerId, Guid scopeItemId,
            bool validationRun = false, string statusFilePath = null)
        {
            var processStartInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, String.Format("\"{0}\" \"{1}\"", containerId, scopeItemId))
            {
                UseShellExecute = false
            };

            // The Validate flag is appended without escaping, which is enough because the constant
            // holds no quotes or backslashes.
            if (validationRun)
                processStartInfo.Arguments = processStartInfo.Arguments + " \"" + Validate + "\"";

            if (!String.IsNullOrEmpty(statusFilePath))
                AdjustProcessArguments(processStartInfo, statusFilePath);

            return processStartInfo;
        }

        public static ProcessStartInfo CreateProcessStartInfo(Guid containerId, Guid scopeItemId, IEnumerable<string> arguments)
        {
            return CreateProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, containerId, scopeItemId, arguments);
        }

        public static ProcessStartInfo CreateProcessStartInfo(string application, Guid containerId, Guid scopeItemId,
            IEnumerable<string> arguments = null)
        {
            var processStartInfo = new ProcessStartInfo(application, String.Format("\"{0}\" \"{1}\"", containerId, scopeItemId))
            {
                UseShellExecute = false
            };

            if (arguments != null)
            {
                foreach (var arg in arguments)
                {
                    AdjustProcessArguments(processStartInfo, arg);
                }
            }

            return processStartInfo;
        }

        public static void AdjustProcessArguments(ProcessStartInfo processInfo, string arg)
        {
            processInfo.Arguments = processInfo.Arguments + " \"" + EscapeArgument(arg) + "\"";
        }

        private static string EscapeArgument(string arg)
        {
            // Null or empty input passes through unchanged, and the concatenation in
            // AdjustProcessArguments then yields an empty quoted argument "".
            if (String.IsNullOrEmpty(arg))
                return arg;

            // Backslashes before a quote are doubled and the quote is escaped. Trailing
            // backslashes are also doubled so they cannot escape the closing quote added by
            // AdjustProcessArguments; for example, C:\dir\ becomes "C:\dir\\", which parses back
            // to C:\dir\.
            var escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }
        #endregion Process Helpers
    }
}
