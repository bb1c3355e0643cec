/*
 * Maps a repository folder onto report data: each report lives in a subfolder named from a prefix
 * and a UTC timestamp and holds prefixed .xml files, while unreported .gz log files sit directly
 * in the repository folder. Report holders and the log holder share one data-set accessor factory,
 * built once from a fixed version and UTF-8 without a byte-order mark, so all their files are read
 * and written with the same settings. Callers create, open or delete time-stamped reports, or get
 * holders that cover the whole repository folder. The error handler must be set before GetLogData
 * is called for it to reach the log holder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Common.Logging;

using Ellavan.O365.SharePoint.Interfaces.ManagementApi;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.Reports
{
    public class ReportDataManager
    {
        #region private static field

        /// <summary>
        /// Static because the static GetDefaultReportFolderName needs the prefix without an
        /// instance; the instance pattern below copies this prefix, so both paths name report
        /// folders alike.
        /// </summary>
        private static readonly FileSystemObjectNameGenerator.Parameters reportFolderNameParameters =
            new FileSystemObjectNameGenerator.Parameters()
            {
                Prefix = "report_"
            };

        /// <summary>
        /// Used only when the constructor builds the accessor factory, so every accessor the
        /// factory hands out carries this version.
        /// </summary>
        private static readonly Version dataSetVersion = new Version(1, 0);

        /// <summary>
        /// Passing false to UTF8Encoding leaves the byte-order mark out of written files.
        /// </summary>
        private static readonly Encoding encoding = new UTF8Encoding(false);

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region private field

        /// <summary>
        /// Root for all report folders and log files; the constructor does not check it for null or
        /// for existence on disk.
        /// </summary>
        private readonly string repositoryFolder;

        // This parameters are used for creating and searching report directories. Report directory contain files with report statistics on some certain UTC time.

        private readonly FileSystemObjectNameGenerator.FileParameters reportFileParameters =
            new FileSystemObjectNameGenerator.FileParameters()
            {
                Prefix = "report_",
                Extension = ".xml"
            };

        // This parameters are used for searching log files which was not reported. This files locates directly under the repositoryFolder.

        private readonly FileSystemObjectNameGenerator.FileParameters unreportedLogFolderParameters =
            new FileSystemObjectNameGenerator.FileParameters()
            {
                Extension = ".gz"
            };

        // Template for report subdirectories.
        private readonly FileSystemObjectNameGenerator.Parameters reportFolderNamePattern =
            new FileSystemObjectNameGenerator.Parameters()
            {
                Prefix = reportFolderNameParameters.Prefix,
            };

        /// <summary>
        /// One instance is shared by every report holder and is wrapped by the checked factory of
        /// each log holder.
        /// </summary>
        private readonly DataSetAccessorFactory dataSetAccessorFactory;

        /// <summary>
        /// Used only to build report folder names; each report holder gets its own generator from
        /// GetFileNameGenerator, which has the same date-time format.
        /// </summary>
        private readonly FileSystemObjectNameGenerator fileNameGenerator;

        /// <summary>
        /// Copied into the checked factory each time GetLogData runs, so a later change does not
        /// reach log holders that already exist.
        /// </summary>
        private System.EventHandler readLogDataErrorHandler;
        #endregion

        #region ctors

        /// <summary>
        /// Touches no files; folders are created only by CreateReport, GetReportData or GetLogData.
        /// </summary>
        public ReportDataManager(string repositoryFolder)
        {
            this.repositoryFolder = repositoryFolder;

            this.fileNameGenerator = GetFileNameGenerator();
            this.dataSetAccessorFactory = new DataSetAccessorFactory(dataSetVersion, encoding);
        }

        #endregion

        #region properties

        public string RepositoryFolder
        {
            get { return this.repositoryFolder; }
        }

        public EventHandler ReadLogDataErrorHandler
        {
            get { return this.readLogDataErrorHandler; }
            set { this.readLogDataErrorHandler = value; }
        }

        #endregion

        #region Report

        /// <summary>
        /// The time is converted to UTC before naming, so the same instant gives the same folder
        /// whatever the local time zone. If the folder already exists this throws
        /// InvalidOperationException, so two calls whose times produce the same name fail on the
        /// second one; with the second-resolution format from GetFileNameGenerator, two times
        /// within the same second map to one name.
        /// </summary>
        public DirectoryReportDataItemHolder<AuditRecord> CreateReport(DateTime time)
        {
            string folderName = GetReportFolderName(time.ToUniversalTime());
            var reportDataHolder = GetReportDataItemHolder(folderName);
            if (reportDataHolder.Exists)
                throw new InvalidOperationException(
                    string.Format(CultureInfo.CurrentCulture, "Can not create new report data folder because folder '{0}', directory already exists.",
                        folderName));

            reportDataHolder.Create();
            return reportDataHolder;
        }

        /// <summary>
        /// Builds a holder for the folder of that time without checking that it exists; callers
        /// check Exists before reading.
        /// </summary>
        public ReportDataItemHolder<string, AuditRecord, long> GetReport(DateTime time)
        {
            string folderName = GetReportFolderName(time.ToUniversalTime());
            return GetReportDataItemHolder(folderName);
        }

        public void DeleteReport(ReportDataItemHolder<string, AuditRecord, long> report)
        {
            if (report == null) throw new ArgumentNullException("report");
            report.Delete();
        }

        #endregion

        /// <summary>
        /// Searches only the top level of the repository for files matching the .gz template;
        /// report subfolders are not searched, and the hash set drops any duplicate path.
        /// </summary>
        public IEnumerable<string> GetUnreportedEventsFile()
        {
            var files = FileUtils.GetFiles(this.RepositoryFolder, this.unreportedLogFolderParameters.GetFileTemplate(),
                SearchOption.TopDirectoryOnly).ToHashSet();
            return files;
        }

        /// <summary>
        /// The holder wraps the repository folder itself rather than a timestamped subfolder. With
        /// createIfDoesNotExists false, a holder whose Exists is false can be returned.
        /// </summary>
        public IReportDataHolder<string, AuditRecord, long> GetReportData(bool createIfDoesNotExists = true)
        {
            var reportDataHolder = GetReportDataItemHolder(RepositoryFolder);
            if (!reportDataHolder.Exists && createIfDoesNotExists)
                reportDataHolder.Create();
            return reportDataHolder;
        }

        /// <summary>
        /// Creates the folder only when it is absent and the flag allows it, in the same way as
        /// GetReportData.
        /// </summary>
        public ILogDataHolder<string, string> GetLogData(bool createIfDoesNotExists = true)
        {
            var logDataHolder = this.CreateLogDataSet(this.RepositoryFolder);
            if (!logDataHolder.Exists && createIfDoesNotExists)
                logDataHolder.Create();
            return logDataHolder;
        }

        #region private methods

        private LogDataHolder CreateLogDataSet(string dataSetObjectFileName)
        {
            // Wraps the shared factory in a checked factory, which also receives the error handler
            // that is current at the time of this call.
            var checkedDataSet =
                new CheckedDataSetAccessorFactory(this.dataSetAccessorFactory,
                    2u);
            checkedDataSet.ReadLogDataErrorHandler = this.ReadLogDataErrorHandler;
            // The holder gets the same .gz extension that GetUnreportedEventsFile searches for.
            var logDataSet = new LogDataHolder(dataSetObjectFileName,
                this.unreportedLogFolderParameters.Extension, checkedDataSet);
            return logDataSet;
        }

        private string GetReportFolderName(DateTime time)
        {
            // Joins the repository path with the generated name, so the result is a full path,
            // unlike GetDefaultReportFolderName.
            var folderPath = Path.Combine(this.RepositoryFolder, this.fileNameGenerator.GetFolderName(this.reportFolderNamePattern, time));
            return folderPath;
        }

        private DirectoryReportDataItemHolder<AuditRecord> GetReportDataItemHolder(string folderName)
        {
            // Each holder gets a new generator instance rather than the field, but with the same
            // date-time format.
            return new DirectoryReportDataItemHolder<AuditRecord>(folderName, this.reportFileParameters, GetFileNameGenerator(),
                this.dataSetAccessorFactory);
        }

        private IFileDataSetWriter<T> CreateFileWriter<T>(DateTime time, FileSystemObjectNameGenerator.FileParameters parameters)
            where T : class
        {
            var fileName = Path.Combine(RepositoryFolder, fileNameGenerator.GetFileName(parameters, time.ToUniversalTime()));

            logger.DebugFormat(CultureInfo.InvariantCulture, "Create file {0} with data set {1} to write.", fileName,
                typeof(T).ToString());

            return dataSetAccessorFactory.GetDataSet<T>(fileName, false).CreateFile();
        }

        #endregion

        #region static methods

        /// <summary>
        /// Returns the bare folder name without the repository path and does not convert the time
        /// to UTC, so callers pass UTC to match the names built by CreateReport.
        /// </summary>
        public static string GetDefaultReportFolderName(DateTime time)
        {
            var fileNameGenerator = GetFileNameGenerator();

            var folderName = fileNameGenerator.GetFolderName(ReportDataManager.reportFolderNameParameters, time);

            return folderName;
        }

        private static FileSystemObjectNameGenerator GetFileNameGenerator()
        {
            // The pattern orders year, month and day, then hour, minute and second, so names with
            // the same prefix sort by time as plain strings; it has second resolution.
            return new FileSystemObjectNameGenerator()
            {
                DateTimeFormat = "yyyy-MM-dd_HHmmss"
            };
        }

        #endregion
    }
}
