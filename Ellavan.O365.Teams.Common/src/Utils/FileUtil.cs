/*
 * Wraps System.IO file and folder operations. The Safe* methods catch any exception, log a warning
 * through Logger, and report failure through their return value instead of throwing. The folder
 * helpers let I/O exceptions propagate. Each method stands alone and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Common.Utils
{
    public static class FileUtil
    {
        /// <summary>
        /// Returns true when the file is absent or was deleted, and false only when File.Delete
        /// throws. errMessage replaces the default prefix of the logged warning, and the exception
        /// message is always appended.
        /// </summary>
        public static bool SafeDeleteFile(string file, string errMessage = null)
        {
            var result = true;
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Logger.Warning((errMessage ?? $"Could not delete file: {file}") + $" with error: {e.Message}");
                    result = false;
                }
            }

            return result;
        }

        public static bool SafeWriteFile(string file, string content, string errMessage = null)
        {
            var result = true;
            try
            {
                // WriteAllText creates or overwrites the file. Any failure, such as a missing
                // directory, is logged and turned into false.
                File.WriteAllText(file, content);
            }
            catch (Exception e)
            {
                Logger.Warning((errMessage ?? $"Cant write to file: {file}") + $" with error: {e.Message}");
                result = false;
            }

            return result;
        }

        public static T SafeReadTextFile<T>(string file, Func<string, T> convert, string errMessage = null,
            bool complain = true)
        {
            try
            {
                // Exceptions from the convert callback are caught here too, so a parse failure and
                // a missing file both yield default(T), which is null for reference types.
                // complain=false suppresses only the warning, not the catch.
                return convert(File.ReadAllText(file));
            }
            catch (Exception e)
            {
                if (complain)
                {
                    Logger.Warning((errMessage ?? $"Cant read from file: {file}") + $" with error: {e.Message}");
                }

                return default;
            }
        }

        /// <summary>
        /// With deleteIfExists, an existing folder is removed recursively and recreated empty;
        /// otherwise an existing folder is kept as is. Exceptions are not caught, and the same path
        /// is returned so calls can be chained.
        /// </summary>
        public static string EnsureFolder(string folder, bool deleteIfExists = false)
        {
            var createFolder = !Directory.Exists(folder);
            if (!createFolder && deleteIfExists)
            {
                Directory.Delete(folder, true);
                createFolder = true;
            }

            if (createFolder)
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        public static string GetUniqueRandomFolder(string parentFolder)
        {
            string folder;
            for (var c = 0;; ++c)
            {
                // GetRandomFileName only produces a random name; it creates nothing on disk.
                folder = Path.Combine(parentFolder, Path.GetRandomFileName());
                if (Directory.Exists(folder))
                {
                    break;
                }

                if (c >= 3)
                {
                    break;
                }
            }

            if (Directory.Exists(folder))
            {
                throw new Exception("Could not create temp folder at: " + parentFolder);
            }

            Directory.CreateDirectory(folder);
            return folder;
        }

        public static List<T> GetFolders<T>(string workingFolder, Func<string, T> accept)
        {
            if (!Directory.Exists(workingFolder))
            {
                return new List<T>();
            }

            // Each subfolder's name, not its full path, goes to accept. A throw from accept
            // becomes default(T), and the filter drops default results, so for T=int an accepted
            // value of 0 is discarded just like a failure.
            return Directory.EnumerateDirectories(workingFolder)
                .Select(s =>
                {
                    try
                    {
                        return accept(Path.GetFileName(s));
                    }
                    catch
                    {
                        return default(T);
                    }
                })
                .Where(s => s != null && !s.Equals(default(T)))
                .ToList();
        }

        public static string GetBackupFileName(string fileName)
        {
            return fileName + ".backup";
        }
    }
}
