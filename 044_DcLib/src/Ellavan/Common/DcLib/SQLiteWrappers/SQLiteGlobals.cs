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
    }
}
