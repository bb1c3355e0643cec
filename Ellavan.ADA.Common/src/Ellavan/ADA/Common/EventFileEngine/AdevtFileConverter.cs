/*
 * Identifies adevt event files and groups event files by server. AdevtFile compares equal by file
 * name ignoring case and orders by end time. AdevtFileConverter wraps its construction and returns
 * null on failure, and AdevtFileManager splits a list of file names into per-computer groups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common.EventFileEngine
{
    [Serializable]
    public partial class AdevtFile : EllaVanEventFile, IComparable<AdevtFile>
    {
        public AdevtFile(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// Equality and hashing both use ordinal case-insensitive file name rules, so two files
        /// whose names differ only in letter case are the same entry in sets and dictionaries.
        /// </summary>
        public override bool Equals(object other)
        {
            AdevtFile other1 = other as AdevtFile;
            if (other1 == null)
                return false;
            return Equals(other1);
        }

        public bool Equals(AdevtFile other)
        {
            return fileName.Equals(other.fileName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(fileName);
        }

        /// <summary>
        /// Sorting a list of these puts the earliest end time first.
        /// </summary>
        public int CompareTo(AdevtFile other)
        {
            return endDT.CompareTo(other.endDT);
        }
    }

    public class AdevtFileConverter : IEllaVanFileConverter
    {
        /// <summary>
        /// Returns null for a null or empty name or when the AdevtFile constructor throws; the
        /// error is traced, not rethrown.
        /// </summary>
        public EllaVanEventFile ConvertToEllaVanFile(string fileName)
        {
            EllaVanEventFile image = null;
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    image = new AdevtFile(fileName);
                }
                catch(Exception e)
                {
                    Trace.TraceInformation(Properties.Resources.STR_AAL_FILE_CONVERT_ERROR, e.ToString());
                }
            }
            return image;
        }
    }

    public class AdevtFileManager
    {
        /// <summary>
        /// Groups files by ComputerName in first-seen order; stringList runs parallel to imageList,
        /// so a name's index locates its group. For names a, b, c on computers X, Y, X the result
        /// is X with a and c, then Y with b. Computer names are matched with default string
        /// equality, and entries that fail to parse are traced and skipped.
        /// </summary>
        public static IList<EllaVanFileByServer> SeparateEventFiles(string[] events)
        {
            EllaVanEventFile curImage;
            var stringList = new List<string>();
            var imageList = new List<EllaVanFileByServer>();

            foreach (var strEvent in events)
            {
                try
                {
                    if (!string.IsNullOrEmpty(strEvent))
                    {
                        curImage = new EllaVanEventFile(strEvent, true);
                        if (!stringList.Contains(curImage.ComputerName))
                        {
                            stringList.Add(curImage.ComputerName);
                            var imageByServer = new EllaVanFileByServer(curImage.ComputerName);
                            imageByServer.files.Add(curImage);
                            imageList.Add(imageByServer);
                        }
                        else
                        {
                            imageList[stringList.IndexOf(curImage.ComputerName)].files.Add(curImage);
                        }
                    }
                }
                catch(Exception e)
                {
                    Trace.TraceWarning(Properties.Resources.STR_EVENT_FILES_SEPARATION_ERROR, strEvent, e.ToString());
                }
            }
            return imageList;
        }

        /// <summary>
        /// Returns true whenever the EllaVanEventFile constructor does not throw, with timestamp
        /// set to the file's end time; constructor exceptions propagate to the caller.
        /// </summary>
        public static bool TryEventFileCollectionTime(string filename, out DateTime timestamp)
        {
            var ef = new EllaVanEventFile(filename);
            timestamp = ef.EndDT;
            return true;
        }
    }
}
