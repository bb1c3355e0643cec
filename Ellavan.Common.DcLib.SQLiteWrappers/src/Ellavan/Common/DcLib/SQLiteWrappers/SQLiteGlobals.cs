using System;
using System.IO;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    /// <summary>
    /// Process-wide SQLite settings of the document stores.
    /// </summary>
    public static class SQLiteGlobals
    {
        /// <summary>
        /// Folder for SQLite's temporary files: the environment variable
        /// System.Data.SQLite.SQLiteTempFolder when it is set, else the user's temporary folder.
        /// </summary>
        public static string TempDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("System.Data.SQLite.SQLiteTempFolder");
                return string.IsNullOrEmpty(dir) ? Path.GetTempPath() : dir;
            }
        }

        /// <summary>
        /// Sets the folder TempDir gives, for this process (through the same environment variable).
        /// </summary>
        public static void SetTempDir(string dir)
        {
            Environment.SetEnvironmentVariable("System.Data.SQLite.SQLiteTempFolder", dir);
        }
    }
}
