using System.IO;

namespace SCMLib
{
    /// <summary>
    /// Where a host keeps its short-term data and trace logs (implemented by the WSA host library).
    /// </summary>
    public interface IPathInfoProvider
    {
        string ShortTermPath { get; }

        string TraceLogPath { get; }
    }

    /// <summary>
    /// Path helpers of SCMLib that its hosts call.
    /// </summary>
    public static class Funcs
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>The folder SCMLib is loaded from.</summary>
        public static string GetSCMLibDirectory()
        {
            return Path.GetDirectoryName(typeof(Funcs).Assembly.Location);
        }

        public static string CultureFormatter(System.IFormatProvider provider, string format, params object[] args)
        {
            return string.Format(provider, format, args);
        }

        /// <summary>The running program's file name without extension (the entry assembly's under Mono).</summary>
        public static string GetProcessFileName()
        {
            System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
            return entry != null ? Path.GetFileNameWithoutExtension(entry.Location) : System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        }
    }
}
