using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    /// <summary>
    /// Manages files that contain mailbox audit events.
    /// </summary>
    public class MailboxAuditLogRepositoryManager
    {

        #region Private variables...

        /// <summary>
        /// Directory that holds the data and statistics files; it is read and written only at the
        /// top level.
        /// </summary>
        private readonly string repositoryPath;

        #endregion Private variables...

        #region Construction...

        public MailboxAuditLogRepositoryManager(string repositoryPath)
		{
            this.repositoryPath = repositoryPath;
        }

        #endregion Construction...

        /// <summary>
        /// Gets last stata file names
        /// </summary>
        public IList<string> GetLastStatFilesNames()
        {
            // Returns null, not an empty list, when no statistics files exist.
            IList<AuditLogEventFile> result = GetLastStatFiles();
            if (result != null)
            {
                return result.Select(rec => rec.FileName).ToList();
            }
            return null;
        }

        /// <summary>
        /// Gets collection of statistics files with last collection date
        /// </summary>
        public IList<AuditLogEventFile> GetLastStatFiles()
        {
            // Files come back sorted newest first, so the first entry carries the latest
            // TimeWritten.
            IList<AuditLogEventFile> statFiles = GetFilesImpl(true);
            if (statFiles.Count == 0)
            {
                return null;
            }
            AuditLogEventFile statFile = statFiles.First();
            // Every statistics file from that latest write time is returned, since several can
            // share one collection time.
            return statFiles.Where(rec => rec.TimeWritten.Equals(statFile.TimeWritten)).ToList();
        }

        /// <summary>
        /// Gets collection of mailbox audit log event files
        /// </summary>
        /// <returns>Collection of mailbox audit log event files</returns>
        public IList<AuditLogEventFile> GetFiles()
        {
            IList<AuditLogEventFile> files = GetFilesImpl(false);
            return files;
        }

        /// <summary>
        /// Gets collection of mailbox audit log event files
        /// </summary>
        /// <param name="stat">Indicates the statistic file</param>
        /// <returns>Collection of mailbox audit log event files</returns>
        public IList<AuditLogEventFile> GetFilesImpl(bool stat)
        {
            List<string> files = new List<string>();
            List<AuditLogEventFile> result = new List<AuditLogEventFile>();
            // A missing directory yields an empty list and does not throw.
            if (!Directory.Exists(this.repositoryPath))
            {
                return result;
            }
            try
            {
                TraceHelper.TraceVerbose("MailboxAuditLogRepositoryManager. GetFilesImpl. Collect list of data files in " + this.repositoryPath);
                TraceHelper.TraceVerbose("MailboxAuditLogRepositoryManager. GetFilesImpl. Stat file - " + stat.ToString());
                files.AddRange(Directory.GetFiles(this.repositoryPath, "*." + (stat ? MailboxAuditLogConsts.StatFileExt : MailboxAuditLogConsts.DataFileExt), SearchOption.TopDirectoryOnly));
                // A name that AuditLogEventFile.Parse rejects is traced and skipped; the scan
                // goes on with the remaining files.
                files.ForEach(fileName =>
                {
                    try
                    {
                        result.Add(AuditLogEventFile.Parse(fileName));
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Failed to parse mailbox audit log file name " + fileName + ": " + ex.ToString());
                    }
                });

                // Check if we found any files
                if (files.Count == 0)
                {
                    TraceHelper.TraceVerbose("Event log record repository manager does not find any files");
                }
                else
                { 
                    // Sorted by TimeWritten in descending order, newest first.
                    result.Sort((first, second) => second.TimeWritten.CompareTo(first.TimeWritten));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to get list of mailbox audit log files: " + ex.ToString());
            }
            return result;
        }

        public void RemoveTempFiles()
        {
            FileHelper.DeleteFilesSafe(this.repositoryPath, "*.tmp");
        }

        public string ConstructTempDataFilePath()
        {
            return FileHelper.CreateTempFileName(this.repositoryPath);
        }

        /// <summary>
        /// Constructs full path to data file
        /// </summary>
        /// <returns>Path to file</returns>
        public string ConstructDataFilePath(DateTime dtFirst, DateTime dtLast, DateTime dtCollection)
        {
            return Path.Combine(this.repositoryPath, ConstructFileName(dtFirst, dtLast, dtCollection, MailboxAuditLogConsts.DataFileExt));
        }

        /// <summary>
        /// Constructs full path to statistic file
        /// </summary>
        /// <returns>Path to file</returns>
        public string ConstructStatFilePath(DateTime dtFirst, DateTime dtLast, DateTime dtCollection)
        {
            return Path.Combine(this.repositoryPath, ConstructFileName(dtFirst, dtLast, dtCollection, MailboxAuditLogConsts.StatFileExt));
        }
        
        /// <summary>
        /// The name is three 8-digit hex values, first, last and collection, plus the extension, e.g.
        /// "_00000000_FFFFFFFF_&lt;collection&gt;.&lt;ext&gt;": the layout AuditLogEventFile.Parse
        /// reads (computer_start_end_written), with an empty computer part.
        /// </summary>
        private static string ConstructFileName(DateTime dtFirst, DateTime dtLast, DateTime dtCollection, string ext)
        {
            var fullPath = String.Format("_{0}_{1}_{2}.{3}",
                                  DateTimeToDword(dtFirst),
                                  DateTimeToDword(dtLast),
                                  DateTimeToDword(dtCollection),
                                  ext);
            return fullPath;
        }
        private static string DateTimeToDword(DateTime dt)
        {
            uint val = 0;
            // MinValue and MaxValue are mapped to fixed values so that open-ended ranges still fit
            // into 32 bits.
            if (dt == DateTime.MinValue)
            {
                val = 0x00000000;
            }
            else if (dt == DateTime.MaxValue)
            {
                val = 0xFFFFFFFF;
            }
            else
            {
                val = Ellavan.Common.Services.Time.DateTimeFunctions.TimeToDWORD(dt);
            }
            // X8 pads to eight uppercase hex digits, so names keep a fixed width; for example, 255
            // becomes "000000FF".
            return String.Format("{0:X8}", val);
        }
    }
}
