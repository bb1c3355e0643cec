/*
 * Creates a list file with default content when it does not exist, then reads its entries through
 * an OmitContainer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
    public static class ListHelper
    {
        /// <summary>
        /// Only a missing file is created; an existing one is left untouched. Any failure is traced
        /// and swallowed, so callers must check for the file afterwards, as ReadPlainList does.
        /// </summary>
        public static void CreateDefaultList(string path, string defaultContent)
        {
            if (!File.Exists(path))
            {
                try
                {
                    var folderPath = Path.GetDirectoryName(path);
                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);
                    FileFunctions.SafeFileCreate(path);
                    File.AppendAllText(path, defaultContent);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error occured while creating empty list {0} Error: {1}", path, ex);
                }
            }
        }

        public static IEnumerable<string> ReadPlainList(string path, string defaultContent)
        {
            CreateDefaultList(path, defaultContent);
            // If creation failed, the result is an empty list rather than an exception.
            if (!File.Exists(path))
                return new List<string>();
            OmitContainer omitContainer = new OmitContainer(new TxtFileReader(path), false);

            return omitContainer.Properties;
        }
    }
}
