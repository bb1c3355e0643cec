// Written from its callers (171 DefaultDataCollectionTask.GenerateRepository, StoreEventsTask.CollectReportSnapshot)
// and modelled on the SharePoint Online twin (120 EmailReportDataBuilder.BuildReport): the build half of the
// repository report builder. The on-premises event carries only its site collection and time, so the farm
// snapshot is the set of its site collections and a change is a site collection that came or went.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using ILog = global::Common.Logging.ILog;
using LogManager = global::Common.Logging.LogManager;

namespace Ellavan.Spa.Core.Reports
{
    public partial class RepositoryReportBuilder
    {
        private const string SnapshotFileName = "sites.snapshot";

        /// <summary>The unreported event files the instance's writers leave in the data path (AuditDataManager's names).</summary>
        private static readonly string[] EventFileTemplates = { "audit_*.gz", "security_*.gz", "view_*.gz" };

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        private readonly IConsoleConfiguration consoleConfiguration;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly CancellationToken cancellationToken;
        private readonly ILockPolicy repositoriesLockPolicy;
        private readonly ILogEventFactory logEventFactory;

        public RepositoryReportBuilder(IConsoleConfiguration consoleConfiguration, IDataSetWriter<LogEventInfo> logWriter,
            CancellationToken cancellationToken, ILockPolicy repositoriesLockPolicy, ILogEventFactory logEventFactory)
        {
            this.consoleConfiguration = consoleConfiguration ?? throw new ArgumentNullException(nameof(consoleConfiguration));
            this.logWriter = logWriter ?? throw new ArgumentNullException(nameof(logWriter));
            this.cancellationToken = cancellationToken;
            this.repositoriesLockPolicy = repositoriesLockPolicy ?? throw new ArgumentNullException(nameof(repositoriesLockPolicy));
            this.logEventFactory = logEventFactory ?? throw new ArgumentNullException(nameof(logEventFactory));
        }

        /// <summary>Raised with the events file of the changes a snapshot found (the handlers copy it).</summary>
        public event EventHandler<FileEventArgs> SnapshotChangesGenerated;

        /// <summary>
        /// Fills the report made for the report time (171 BackgroundTaskManager, AuditDataManager.CreateReport) with
        /// the unreported event files, after taking the farm snapshot when asked, and deletes the files it took in.
        /// The report stays when the wrapper is disposed: the host reads it later (172 TaskService).
        /// </summary>
        public CustomResourceWrapper<IReportData<string, long>> BuildReport(ISharePointDataService dataService, IEnumerable<IFileEventWriter> eventWriters,
            string centralAdministrationUrl, ChangeSummaryReportParameters parameters, bool takeSnapshot, bool saveTransaction)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            // The name AuditDataManager.CreateReport gives the folder.
            var generator = new FileSystemObjectNameGenerator { DateTimeFormat = "yyyy-MM-dd_HHmmss_fff" };
            var folder = Path.Combine(parameters.DataPath, generator.GetFolderName(ReportFolderParameters, parameters.ReportTime.ToUniversalTime()));
            var report = new ReportData(folder, generator);
            if (!report.Exists)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "The report data folder '{0}' does not exist.", folder));

            if (takeSnapshot)
                TakeSnapshot(dataService, centralAdministrationUrl, saveTransaction);

            var eventFilesToDelete = ReportUtils.AddUnreportedEventsFileNoThrow(() => GetUnreportedEventFiles(parameters.DataPath), report,
                eventWriters, logWriter, logEventFactory, cancellationToken);
            // Null: the files could not be listed, and all are left for the next report.
            eventFilesToDelete?.ForEach(file => ReportUtils.DeleteEventFile(file, logWriter, logEventFactory));

            return new CustomResourceWrapper<IReportData<string, long>>(report, Utils.NoDisposeStrategy);
        }

        /// <summary>Takes the farm snapshot; its changes wait in the temp data path for the next report.</summary>
        public void CreateSnapshot(ISharePointDataService dataService, bool saveTransaction)
        {
            TakeSnapshot(dataService, null, saveTransaction);
        }

        /// <summary>
        /// Compares the farm's site collections (the central administration's left out) with the stored snapshot,
        /// writes one event for each site collection that came or went into a new events file of the temp data path,
        /// stores the new snapshot and raises SnapshotChangesGenerated. The first snapshot only stores the state.
        /// With saveTransaction the snapshot is written beside the old one and then put in its place, so a failed
        /// write leaves the old one whole.
        /// </summary>
        private void TakeSnapshot(ISharePointDataService dataService, string centralAdministrationUrl, bool saveTransaction)
        {
            if (dataService == null)
                throw new ArgumentNullException(nameof(dataService));
            string changesFile = null;
            Utils.ExecuteWithLock(repositoriesLockPolicy, () =>
            {
                var sites = GetSites(dataService, centralAdministrationUrl);
                var paths = Utils.ExecuteWithLock(consoleConfiguration,
                    () => new KeyValuePair<string, string>(consoleConfiguration.RepositoryConfiguration?.Path ?? consoleConfiguration.DataPath, consoleConfiguration.TempDataPath));
                var snapshotFile = Path.Combine(paths.Key, SnapshotFileName);
                var previous = File.Exists(snapshotFile)
                    ? new HashSet<Guid>(File.ReadAllLines(snapshotFile).Where(l => l.Length > 0).Select(l => Guid.Parse(l)))
                    : null;
                if (previous != null)
                {
                    var changed = sites.Where(s => !previous.Contains(s)).Concat(previous.Where(s => !sites.Contains(s))).ToList();
                    if (changed.Count > 0)
                        changesFile = WriteChanges(paths.Value, changed);
                }
                SaveSnapshot(snapshotFile, sites, saveTransaction);
            });
            if (changesFile != null)
                SnapshotChangesGenerated?.Invoke(this, new FileEventArgs(changesFile));
        }

        private HashSet<Guid> GetSites(ISharePointDataService dataService, string centralAdministrationUrl)
        {
            var sites = new HashSet<Guid>();
            var farm = dataService.GetFarm();
            foreach (var webApplication in dataService.GetWebApplications(farm.Id))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (webApplication.IsCentralAdministration || IsSameUrl(webApplication.Url, centralAdministrationUrl))
                    continue;
                foreach (var site in dataService.GetSites(webApplication.Id))
                    sites.Add(site.Id);
            }
            return sites;
        }

        private static bool IsSameUrl(string url, string otherUrl)
        {
            return !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(otherUrl)
                && string.Equals(url.TrimEnd('/'), otherUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        private static string WriteChanges(string folder, IEnumerable<Guid> changedSites)
        {
            var occurred = DateTime.UtcNow;
            using (var writer = new AuditDataManager(folder).CreateAuditEventWriter(DateTime.Now))
            {
                foreach (var site in changedSites)
                    writer.AppendRecord(new Event { SiteId = site, Occurred = occurred });
                var file = writer.Close();
                Log.DebugFormat(CultureInfo.InvariantCulture, "Snapshot changes written to {0}.", file);
                return file;
            }
        }

        private static void SaveSnapshot(string snapshotFile, IEnumerable<Guid> sites, bool saveTransaction)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(snapshotFile));
            var lines = sites.Select(s => s.ToString("D", CultureInfo.InvariantCulture));
            if (!saveTransaction)
            {
                File.WriteAllLines(snapshotFile, lines);
                return;
            }
            var newFile = snapshotFile + ".new";
            File.WriteAllLines(newFile, lines);
            if (File.Exists(snapshotFile))
                File.Delete(snapshotFile);
            File.Move(newFile, snapshotFile);
        }

        private static IEnumerable<string> GetUnreportedEventFiles(string dataPath)
        {
            if (!Directory.Exists(dataPath))
                return Enumerable.Empty<string>();
            return EventFileTemplates.SelectMany(template => Directory.GetFiles(dataPath, template, SearchOption.TopDirectoryOnly)).ToList();
        }
    }
}
