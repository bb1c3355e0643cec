/*
 * Finds the AAL data files kept for one forest under a base directory, and builds the names of
 * such files. The folder is the value returned by DomainConfiguration.InitializeForest plus
 * "_AAL", resolved against the base directory through ADSnapshot.GetDataPath. Both lookups list
 * top-level "*.dat" files and parse each name with AALFileConverter.ParseFileName into a request
 * range and a write time. They then keep a file when its request range overlaps the window, or
 * when its write time falls inside it. Errors during a lookup are traced and swallowed, so the
 * caller gets whatever was collected before the failure, possibly an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Utils;
using Utils;

namespace Ellavan.ADA.Common.AAL
{
    /// <summary>
    /// Manages Storage for AAL files
    /// </summary>
    public abstract class AALRepositoryManager
    {
        /// <summary>
        /// Initializes a new instance of the AALRepositoryManager class.
        /// </summary>
        protected AALRepositoryManager(string domainName, string repositoryBaseDirectory)
        {
            // Both values are stored as given, without checks; every lookup reads them again
            // through GetAALFolder, so changing either property later redirects later lookups.
            this.DomainName = domainName;
            this.RepositoryBaseDirectory = repositoryBaseDirectory; 
        }

        private string m_DomainName;
        /// <summary>the forest we are dealing with</summary>
        public string DomainName
        {
            get { return this.m_DomainName; }
            set { this.m_DomainName = value; }
        }

        private string m_RepositoryBaseDirectory;
        /// <summary>
        /// Gets or sets the base directory where the directory with files are located.
        /// </summary>
        public string RepositoryBaseDirectory
        {
            get { return m_RepositoryBaseDirectory; }
            set { m_RepositoryBaseDirectory = value; }
        }

        /// <summary>
        /// Static so callers can resolve the folder for any forest without an instance; the lookups
        /// pass the instance's own properties here.
        /// </summary>
        public static string GetAALFolder(string domainName, string repositoryBaseDirectory)
        {
            string bareFolderName2 = GetAalFolderName(domainName);
            return ADSnapshot.GetDataPath(repositoryBaseDirectory, bareFolderName2);
        }

        public static string GetAalFolderName(string domainName)
        {
            // The suffix is appended to whatever InitializeForest returns; if it returned "corp",
            // the folder name would be "corp_AAL".
            return DomainConfiguration.Instance.InitializeForest(domainName) + "_AAL";
        }

        /// <summary>
        /// Returns files whose request range overlaps the inclusive window [dtFrom, dtTo]. The file
        /// times are converted to UTC before comparing, so the bounds are expected in UTC as well.
        /// </summary>
        protected List<string> GetFilesByEventTime(DateTime dtFrom, DateTime dtTo)
        {
            Trace.TraceInformation("AALRepositoryManager::GetFilesByEventTime - looking for Files by time - from " + DateTimeFunctions.DateTimeToIso8601String(dtFrom) + "  CB - till " + DateTimeFunctions.DateTimeToIso8601String(dtTo) + ".");

            List<string> to_return = new List<string>();

            try
            {
                // A forest name that fails the check yields an empty list without touching the
                // disk.
                if (!DomainConfiguration.Instance.CheckForestName(DomainName))
                    return to_return;

                string strCurAALFolder = GetAALFolder(DomainName, RepositoryBaseDirectory);
                Trace.TraceInformation("GetFilesByEventTime --> Looking for files in folder " + strCurAALFolder);
                // get all files within the directory
                string[] strFiles = Directory.GetFiles(strCurAALFolder, "*.dat", SearchOption.TopDirectoryOnly);

                Trace.TraceInformation("GetFilesByEventTime --> Found {0} files for range", strFiles.Length);

                // go through every file to compare the file
                foreach (string curFile in strFiles)
                {
                    string eventFileName = string.Empty;
                    DateTime dateRequestFirst = DateTime.MinValue;
                    DateTime dateRequestLast = DateTime.MinValue;
                    DateTime writeDate = DateTime.MinValue;

                    // Files whose names cannot be parsed are skipped silently; the parsed write
                    // date is not used by this method.
                    if (!AALFileConverter.ParseFileName(Path.GetFileNameWithoutExtension(curFile), ref dateRequestFirst, ref dateRequestLast, ref eventFileName, ref writeDate))
                    {
                        continue;
                    }

                    //convert files timestamps to UTC DateTime
                    dateRequestFirst = dateRequestFirst.ToUniversalTime();
                    // ToUniversalTime leaves values already marked UTC unchanged and treats Local
                    // or Unspecified values as local time.
                    dateRequestLast = dateRequestLast.ToUniversalTime();

                    // The three tests cover a start inside the window, an end inside it, and a
                    // range that spans the whole window. For a window of 10 to 12, a file spanning
                    // 12 to 14 matches the first test, 9 to 10 matches the second because the
                    // bounds are inclusive, and 9 to 13 matches the third. A file spanning 8 to 9
                    // matches none.
                    if ((dateRequestFirst >= dtFrom && dateRequestFirst <= dtTo)
                        || (dateRequestLast >= dtFrom && dateRequestLast <= dtTo)
                        || (dateRequestFirst < dtFrom && dateRequestLast > dtTo))
                    {
                        to_return.Add(curFile);
                        Trace.TraceInformation(Path.GetFileName(curFile) + "\r\n : " + dateRequestFirst.ToString() + " - " + dateRequestLast.ToString());
                    }
                }
                if (to_return.Count == 0)
                {
                    Trace.TraceInformation("GetFilesByEventTime --> Files not found for range " + dtFrom.ToString() + " - " + dtTo.ToString() + ".");
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing folder, ends the scan here, and the files
                // matched so far are still returned.
                Trace.TraceInformation("AALRepositoryManager::GetFilesByEventTime --> " + ex);
            }

            return to_return;
        }

        /// <summary>
        /// Generates the list of he AAL files that were written in the specified range.
        /// </summary>
        /// <param name="strict">controls if we should look for a period that does definitely have events or may have some</param>
        public List<string> GetFilesByTimeWritten(DateTime dtFrom, DateTime dtTo, bool strict = true)
        {
            Trace.TraceInformation("AALRepositoryManager::GetFilesByTimeWritten - looking for Files by time - from " + DateTimeFunctions.DateTimeToIso8601String(dtFrom) + "  CB - till " + DateTimeFunctions.DateTimeToIso8601String(dtTo) + ".");

            // Pairs of path and write time are kept so the result can be sorted by write time at
            // the end.
            List<KeyValuePair<string /* file name */, DateTime /*write time*/ >> thisDict = new List<KeyValuePair<string, DateTime>>();

            try
            {
                if (!DomainConfiguration.Instance.CheckForestName(DomainName))
                    return new List<string>();

                string strCurAALFolder = GetAALFolder(DomainName, RepositoryBaseDirectory);
                Trace.TraceInformation("GetFilesByTimeWritten --> Looking for files in folder " + strCurAALFolder);
                // get all files within the directory
                string[] strFiles = Directory.GetFiles(strCurAALFolder, "*.dat", SearchOption.TopDirectoryOnly);

                Trace.TraceInformation("GetFilesByTimeWritten --> Found {0} files for range", strFiles.Length);

                // go through every file to compare the file
                foreach (string strCurFile in strFiles)
                {
                    string eventFileName = string.Empty;
                    DateTime dateRequestFirst = DateTime.MinValue;
                    DateTime dateRequestLast = DateTime.MinValue;
                    DateTime writeDate = DateTime.MinValue;

                    if (!AALFileConverter.ParseFileName(Path.GetFileNameWithoutExtension(strCurFile), ref dateRequestFirst, ref dateRequestLast, ref eventFileName, ref writeDate))
                    {
                        continue;
                    }

                    //convert files timestamps to UTC DateTime
                    dateRequestFirst = dateRequestFirst.ToUniversalTime();
                    dateRequestLast = dateRequestLast.ToUniversalTime();

                    // Strict mode excludes both bounds, while non-strict mode includes them. A
                    // file written exactly at dtFrom is returned only when strict is false. The
                    // write date is compared as parsed, without the UTC conversion applied to the
                    // request times.
                    if (strict)
                    {
                        if (writeDate > dtFrom && writeDate < dtTo)
                        {
                            thisDict.Add(new KeyValuePair<string, DateTime>(strCurFile, writeDate));
                            Trace.TraceInformation(Path.GetFileName(strCurFile) + "\r\n : " + dateRequestFirst.ToString() + " , " + dateRequestLast.ToString());
                        }
                    }
                    else
                    {
                        if (writeDate >= dtFrom && writeDate <= dtTo)
                        {
                            thisDict.Add(new KeyValuePair<string, DateTime>(strCurFile, writeDate));
                            Trace.TraceInformation(Path.GetFileName(strCurFile) + "\r\n : " + dateRequestFirst.ToString() + " , " + dateRequestLast.ToString());
                        }
                    }

                }
                if (thisDict.Count == 0)
                {
                    Trace.TraceInformation("GetFilesByTimeWritten --> Files not found for range " + dtFrom.ToString() + " - " + dtTo.ToString() + ".");
                }
            }
            catch (Exception ex)
            {
                // As in the event-time lookup, the exception is only traced, and the pairs
                // collected so far still reach the sort below.
                Trace.TraceInformation("AALRepositoryManager::StorageMETHOD_GetFilesByTimeWritten --> " + ex);
            }

            // Newest writes come first. OrderByDescending is stable, so files with equal write
            // times keep the order in which Directory.GetFiles listed them.
            return thisDict.OrderByDescending(x => x.Value).Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Constructs the AAL file name from time range.
        /// </summary>
        /// <param name="dtFrom">The dt from.</param>
        /// <param name="dtTo">The dt to.</param>
        /// <param name="strServerName">Name of the server.</param>
        /// <returns>AAL file name</returns>
        public static string ConstructAALFileName(DateTime dtFrom, DateTime dtTo, DateTime timeWritten, string strServerName, bool bFull)
        {
            Trace.TraceInformation("ConstructAALFileName -->  dtFrom =" + DateTimeFunctions.DateTimeToIso8601String(dtFrom) + " ,  dtTo = " + DateTimeFunctions.DateTimeToIso8601String(dtTo) + " , timeWritten  =" + DateTimeFunctions.DateTimeToIso8601String(timeWritten));
            // Each of the three times goes through constructFileTime, and the results are joined
            // by underscores in the order from, to, written.
            string bareFilename = constructFileTime(dtFrom) + "_" + constructFileTime(dtTo) + "_" + constructFileTime(timeWritten);
            // The server name is upper-cased and put in front. The extension is "fAAL" when bFull
            // is true and "zAAL" otherwise.
            string filepath = strServerName.ToUpper() + "_" + bareFilename + "." + (bFull ? "fAAL" : "zAAL");
            Trace.TraceInformation("ChangeAALResult --> Constructed " + filepath);
            return filepath;
        }

        /// <summary>
        /// Constructs the AAL file name from time range.
        /// </summary>
        /// <param name="dtFrom">The dt from.</param>
        /// <param name="dtTo">The dt to.</param>
        /// <param name="strServerName">Name of the server.</param>
        /// <returns>AAL file name</returns>
        public static string ConstructAALFileName(DateTime dtFrom, DateTime dtTo, string strServerName, bool bFull)
        {
            // This overload stamps the write time with the current UTC time, so two calls with the
            // same range can produce different names.
            return ConstructAALFileName(dtFrom, dtTo, DateTime.UtcNow, strServerName, bFull);
        }

        private static string constructFileTime(DateTime d)
        {
            // The TimeToDWORD result is rendered with its default string form, with no padding or
            // fixed width.
            return String.Format("{0}", DateTimeUtils.TimeToDWORD(d));
        }
    }
}
