// Missing from the tree; written from its callers (LogWriterBase.TraceStartInfo and
// FileLogWriter.GetLogFilePath), after Ellavan.Common.Services.EnvironmentTraceHelper (054), which
// writes the same record to System.Diagnostics.Trace instead of a log writer.
namespace Ellavan.CommonAPI.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Names the program that traces and writes a short record of its host to a log writer.
    /// </summary>
    public static class EnvironmentTraceHelper
    {
        /// <summary>
        /// The program's entry assembly; when no managed executable started the process (a host
        /// loads the library), this library itself.
        /// </summary>
        public static Assembly GetAssembly()
        {
            return Assembly.GetEntryAssembly() ?? typeof(EnvironmentTraceHelper).Assembly;
        }

        public static void TraceEnvironmentInformation(Assembly assembly, ILogWriter logWriter)
        {
            var fileVersion = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute));
            logWriter.TraceInformation(
                "OS: " + Environment.OSVersion + Environment.NewLine +
                "Machine Name: " + Environment.MachineName + Environment.NewLine +
                "User Account: " + Environment.UserDomainName + "\\" + Environment.UserName + Environment.NewLine +
                "Processors: " + Environment.ProcessorCount + Environment.NewLine +
                "CLR: " + Environment.Version + Environment.NewLine +
                "Assembly: " + assembly.GetName().Name + " " + (fileVersion != null ? fileVersion.Version : assembly.GetName().Version.ToString()) + Environment.NewLine +
                "Process: " + Process.GetCurrentProcess().Id);
        }
    }
}
