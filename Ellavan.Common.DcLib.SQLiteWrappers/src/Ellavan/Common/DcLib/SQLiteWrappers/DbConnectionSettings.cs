using System;
using System.Collections.Generic;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public class DbConnectionSettings
    {
        #region FilePath
        private readonly string p_FilePath;
        public string FilePath { get { return p_FilePath; } }
        #endregion

        #region SharedCache
        private bool p_SharedCache = true;

        public bool SharedCache
        {
            get { return p_SharedCache; }
            set { p_SharedCache = value; }
        }
        #endregion

        #region FileMode
        private string p_FileMode;

        public string FileMode
        {
            get { return p_FileMode; }
            set { p_FileMode = value; }
        }
        #endregion

        #region Immutable
        private bool p_Immutable;

        public bool Immutable
        {
            get { return p_Immutable; }
            set { p_Immutable = value; }
        }
        #endregion

        public DbConnectionSettings(string filePath)
        {
            p_FilePath = filePath;

            p_PragmaList.Add("page_size", "32768");
            p_PragmaList.Add("foreign_keys", "ON");
            p_PragmaList.Add("journal_mode", "WAL");
            p_PragmaList.Add("synchronous", "NORMAL");
            
            Immutable = false;
        }

        private string BuildConnectionString()
        {
            string fp = FilePath;
            if (!StringComparer.OrdinalIgnoreCase.Equals(FileMode, "Memory"))
            {
                fp = GetUri(FilePath);
                if (FilePath.StartsWith(@"\\"))
                {
                    //Disable forward slashes translation (to back-slashes) for UNC path
                    fp = fp.Remove(0, 7).Insert(0, @"\\");
                }
                else
                    fp = fp.Remove(0, 5); // the "file:" scheme is written by the format below
            }

            // System.Data.SQLite reads a URI only under FullUri, and SQLite refuses an empty mode,
            // so an unset FileMode leaves the mode out.
            return string.Format("FullUri=file:{0}?{1}cache={2}&immutable={3}",
                fp, string.IsNullOrEmpty(FileMode) ? "" : "mode=" + FileMode + "&", SharedCache ? "shared" : "private", Immutable ? "1" : "0");
        }

        private static string GetUri(string path)
        {
            string fd = path;
            var fileUri = new Uri(fd);
            return fileUri.AbsoluteUri;
        }

        private Dictionary<string, string> p_PragmaList = new Dictionary<string, string>();

        #region DefautRetryTimeout
        /// <summary>
        /// Passed to SQLiteConnection.DefaultTimeout, which counts seconds. It stays 0 unless set.
        /// </summary>
        private int p_DefautRetryTimeout;
        public int DefautRetryTimeout
        {
            get { return p_DefautRetryTimeout; }
            set { p_DefautRetryTimeout = value; }
        }
        #endregion
        public void SetPragma(string pragmaName, string pragmaValue)
        {
            p_PragmaList[pragmaName] = pragmaValue;
        }

        public IDictionary<string, string> PragmaList
        {
            get { return new Dictionary<string, string>(p_PragmaList); }
        }

        public string ConnString
        {
            get { return BuildConnectionString(); }
        }

        public DbConnectionSettings Clone()
        {
            var result = (DbConnectionSettings)MemberwiseClone();
            // MemberwiseClone copies only the dictionary reference, so the clone gets its own
            // dictionary. Otherwise, SetPragma on either instance would change both.
            result.p_PragmaList = new Dictionary<string, string>(PragmaList);
            return result;
        }
    }
}
