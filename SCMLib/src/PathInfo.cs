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

        /// <summary>
        /// The folder of the edition's task files (139): &lt;data&gt;\&lt;edition&gt;\Xml, where the data folder is the one
        /// ELLAVAN_AUDITCORE_DATA names (as Ellavan.AuditCore reads it), else EllaVan in the machine's common data.
        /// </summary>
        public static string GetXmlPath(EditionType edition)
        {
            string data = System.Environment.GetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA");
            if (string.IsNullOrEmpty(data))
                data = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "EllaVan");
            return Path.Combine(Path.Combine(data, edition.ToString()), "Xml");
        }

        /// <summary>The text without the blanks and NUL characters around it (139: a server's error text); null stays null.</summary>
        public static string TrimEmptyChars(string text)
        {
            return text == null ? null : text.Trim(' ', '\t', '\r', '\n', '\0');
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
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
