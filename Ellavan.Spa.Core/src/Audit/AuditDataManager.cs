// Written from its callers in 171 (ServiceHostProxy: the audit archive's report and position data;
// the Audit/Security/View event writer factories; BackgroundTaskManager: the change-summary report
// folder) and modelled on its SharePoint Online twin (120 Ellavan.O365.Spa.Core.Reports.
// ReportDataManager): the event files of one instance under one folder.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;
using ILog = global::Common.Logging.ILog;
using LogManager = global::Common.Logging.LogManager;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Keeps the event files (content, security and view events, each of its own name prefix) and
    /// the report folders (report_ and a UTC time) under one folder.
    /// </summary>
    public class AuditDataManager
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();
        private static readonly Version DataSetVersion = new Version(1, 0);
        private static readonly Encoding FileEncoding = new UTF8Encoding(false);

        private static readonly FileSystemObjectNameGenerator.Parameters ReportFolderParameters =
            new FileSystemObjectNameGenerator.Parameters { Prefix = "report_" };
        private static readonly FileSystemObjectNameGenerator.FileParameters ReportFileParameters =
            new FileSystemObjectNameGenerator.FileParameters("report_", ".xml");
        private static readonly FileSystemObjectNameGenerator.FileParameters AuditEventFileParameters =
            new FileSystemObjectNameGenerator.FileParameters("audit_", ".gz");
        private static readonly FileSystemObjectNameGenerator.FileParameters SecurityEventFileParameters =
            new FileSystemObjectNameGenerator.FileParameters("security_", ".gz");
        private static readonly FileSystemObjectNameGenerator.FileParameters ViewEventFileParameters =
            new FileSystemObjectNameGenerator.FileParameters("view_", ".gz");
        private const string PositionLogExtension = ".pos";

        private readonly string repositoryFolder;
        private readonly DataSetAccessorFactory dataSetAccessorFactory = new DataSetAccessorFactory(DataSetVersion, FileEncoding);
        private readonly FileSystemObjectNameGenerator fileNameGenerator = GetFileNameGenerator();

        public AuditDataManager(string repositoryFolder)
        {
            this.repositoryFolder = repositoryFolder;
        }

        /// <summary>Handed to the position logs made afterwards; raised when one cannot be read back.</summary>
        public EventHandler ReadLogDataErrorHandler { get; set; }

        public IFileDataSetWriter<Event> CreateAuditEventWriter(DateTime time) => CreateFileWriter<Event>(time, AuditEventFileParameters);

        public IFileDataSetWriter<SecurityEvent> CreateSecurityEventWriter(DateTime time) => CreateFileWriter<SecurityEvent>(time, SecurityEventFileParameters);

        public IFileDataSetWriter<ViewEvent> CreateViewEventWriter(DateTime time) => CreateFileWriter<ViewEvent>(time, ViewEventFileParameters);

        /// <summary>A new report folder for the time (UTC); one that exists already is an error.</summary>
        public DirectoryReportDataItemHolder<Event> CreateReport(DateTime time)
        {
            var folder = Path.Combine(repositoryFolder, fileNameGenerator.GetFolderName(ReportFolderParameters, time.ToUniversalTime()));
            var report = new DirectoryReportDataItemHolder<Event>(folder, ReportFileParameters, GetFileNameGenerator(), dataSetAccessorFactory);
            if (report.Exists)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                    "Can not create new report data folder because folder '{0}', directory already exists.", folder));
            report.Create();
            return report;
        }

        /// <summary>The content-event files waiting in the archive folder; the folder is made when asked and missing.</summary>
        public IReportDataHolder<string, Event, long> GetAuditArchiveReport(string auditArchiveDataPath, bool createIfDoesNotExists)
        {
            var holder = new DirectoryReportDataItemHolder<Event>(auditArchiveDataPath, AuditEventFileParameters, GetFileNameGenerator(), dataSetAccessorFactory);
            if (!holder.Exists && createIfDoesNotExists)
                holder.Create();
            return holder;
        }

        /// <summary>The position logs of the archive folder's files (how far each was copied).</summary>
        public ILogDataHolder<string, string> GetAuditArchiveLogData(string auditArchiveDataPath, bool createIfDoesNotExists)
        {
            var checkedFactory = new CheckedDataSetAccessorFactory(dataSetAccessorFactory, 2u) { ReadLogDataErrorHandler = ReadLogDataErrorHandler };
            var holder = new LogDataHolder(auditArchiveDataPath, PositionLogExtension, checkedFactory);
            if (!holder.Exists && createIfDoesNotExists)
                holder.Create();
            return holder;
        }

        private IFileDataSetWriter<T> CreateFileWriter<T>(DateTime time, FileSystemObjectNameGenerator.FileParameters parameters)
        {
            Directory.CreateDirectory(repositoryFolder);
            var fileName = Path.Combine(repositoryFolder, fileNameGenerator.GetFileName(parameters, time.ToUniversalTime()));
            Logger.DebugFormat(CultureInfo.InvariantCulture, "Create file {0} with data set {1} to write.", fileName, typeof(T));
            return dataSetAccessorFactory.GetDataSet<T>(fileName, false).CreateFile();
        }

        private static FileSystemObjectNameGenerator GetFileNameGenerator()
        {
            return new FileSystemObjectNameGenerator { DateTimeFormat = "yyyy-MM-dd_HHmmss_fff" };
        }
    }
}
