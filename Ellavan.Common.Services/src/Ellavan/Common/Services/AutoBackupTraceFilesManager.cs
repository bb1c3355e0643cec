/*
 * Builds paths for prefix-named .log trace files in one directory and prunes old ones.
 * CreateFilePathWithTime puts the current time into the name. Retention finds files that match the
 * prefix, uses ForEachFile to parse that time back out, and deletes all but the newest filesCount.
 * Files whose name holds no parsable time, such as the one from CreateFilePath, are never deleted
 * by Retention.
 */
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Common.Services
{
    public class AutoBackupTraceFilesManager
    {
        private string traceDirPath;
        private string fileNamePrefix;
        public const string Extension = ".log";
        public const string ZipExtension = ".zip";

        public AutoBackupTraceFilesManager(string traceDirPath, string fileNamePrefix)
        {
            this.traceDirPath = traceDirPath;
            this.fileNamePrefix = fileNamePrefix;
        }

        public string CreateFilePath()
        {
            string fileName = fileNamePrefix + Extension;
            return Path.Combine(traceDirPath, fileName);
        }


        public string CreateFilePathWithTime()
        {
            string currTimeStr = DateTimeFunctions.DateTimeToUtcUnderscoreString(DateTime.Now);
            string fileName = fileNamePrefix + "_" + currTimeStr + Extension;
            return Path.Combine(traceDirPath, fileName);
        }

        /// <summary>
        /// Keeps the filesCount newest timestamped files. For example, with filesCount 2 and five
        /// timestamped files sorted newest first as indexes 0 to 4, indexes 2, 3 and 4 are deleted.
        /// A file whose timestamp equals one already seen is not added, so it is neither counted
        /// nor deleted. A count of zero deletes every timestamped file, and a negative count makes
        /// the indexing throw.
        /// </summary>
        public void Retention(int filesCount)
        {
            Dictionary<DateTime, string> dict = new Dictionary<DateTime, string>();
            string[] paths = Directory.GetFiles(traceDirPath, fileNamePrefix + "*.*");

            ForEachFile(paths, (key, path) =>
            {
                if (!dict.ContainsKey(key))
                    dict.Add(key, path);
            });

            var sortedKeys = dict.Keys.OrderByDescending(_ => _).ToList();
            if (sortedKeys.Count > filesCount)
            {
                for (int i = filesCount; i < sortedKeys.Count; i++)
                {
                    var key = sortedKeys[i];
                    FileHelper.DeleteFileSafe(dict[key]);
                }
            }

        }

        void ForEachFile(string[] paths, Action<DateTime, string> del)
        {
            foreach (var path in paths)
            {
                // Removes every occurrence of the prefix, then strips underscores at both ends,
                // leaving the time part: prefix "app" and file "app_T.log" give "T".
                string fName = Path.GetFileNameWithoutExtension(path).Replace(fileNamePrefix, String.Empty);
                fName = fName.Trim("_".ToCharArray());

                if (String.IsNullOrEmpty(fName))
                    continue;

                DateTime key = DateTime.Now;
                // A name that does not parse as a time is skipped and never passed to the
                // callback.
                try
                {
                    key = DateTimeFunctions.UtcUnderscoreStringToDateTime(fName);
                }
                catch (Exception)
                {
                    continue;
                }
                del?.Invoke(key, path);
            }
        }

    }

}
