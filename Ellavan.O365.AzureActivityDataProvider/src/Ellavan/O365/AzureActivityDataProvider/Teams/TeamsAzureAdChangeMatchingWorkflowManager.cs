/*
 * Builds the Teams change-collection workflow for one scope. A single action item pulls changes
 * from a real-time provider and appends them to a timestamped dump file in one transaction. It
 * then deletes dumps and log batch files older than the retention window. Paths come from a
 * per-scope path manager over the short-term archive, and the window is read once when the manager
 * is constructed, so later settings changes need a new manager.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAdAuditDataModel;
using static Ellavan.O365.AzureAdResources.CollectorResources;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class TeamsAzureAdChangeMatchingWorkflowManager
    {
        private readonly RepositoryTeamsPathManager _repositoryTeamsPathManager;
        private readonly string _shortTermArchivePath;
        private readonly ScopeCommonSettings _scopeSettings;
        private readonly int _serviceRecordsRetentionWindowDays;

        public TeamsAzureAdChangeMatchingWorkflowManager(ScopeCommonSettings scopeSettings, string shortTermArchivePath)
        {
            _scopeSettings = scopeSettings;
            _shortTermArchivePath = shortTermArchivePath;
            _repositoryTeamsPathManager = new RepositoryTeamsPathManager(_shortTermArchivePath, _scopeSettings.Id);

            var collectorSettings = AzureAdCollectorSettingsManager.GetSettings(_scopeSettings.Id, _shortTermArchivePath);
            // Clamped to at least one day, so a setting of 0 or a negative value still keeps one
            // day of records. For example, 0 gives a cutoff of now minus one day.
            _serviceRecordsRetentionWindowDays = Math.Max(1, collectorSettings.RetentionSettings.ServiceRecordsRetentionDays);
            Trace.TraceInformation(string.Format("[{0}] Service records retention window for scope {1} is {2} days.", MsTeamsManagementApi,
                    _scopeSettings.Name, _serviceRecordsRetentionWindowDays));
        }

        public IWorkflow CreateWorkflow()
        {
            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            var workItem = new ActionWorkItem(() =>
                                                  {
                                                      // One UTC time is taken per run and used both for
                                                      // the dump file name and for both cleanup cutoffs,
                                                      // so they agree. With a 7-day window and a run at
                                                      // noon, the files removed are those older than noon
                                                      // seven days earlier.
                                                      var nowTime = DateTime.UtcNow;
                                                      Trace.TraceInformation("Audit of {0} is started", nowTime);

                                                      // The cleaners get their cutoffs before collection
                                                      // starts but only run after the write finishes.
                                                      // Because the window is at least one day, files
                                                      // written in this run are never older than the
                                                      // cutoff.
                                                      var restoreCookie = new TimestampedFileCleaner(_repositoryTeamsPathManager.GetLogsPath(), nowTime.AddDays(-_serviceRecordsRetentionWindowDays));

                                                      var serviceRecordCookie =
                                                          new ExpiredDumpCleaner(_repositoryTeamsPathManager.GetDataPath(), nowTime.AddDays(-_serviceRecordsRetentionWindowDays));

                                                      var timeManager = new DumpTimeFileManager(_repositoryTeamsPathManager.GetDataPath(), "xml");
                                                      var teamsSerializer = new BinarySerializer<AzureAdChange>();
                                                      var repositoryWriter = new TransactionalWriter<AzureAdChange>(timeManager.CreateFilePath(nowTime), teamsSerializer);
                                                      // A new provider is created on every run.
                                                      var aadService = CreateServiceRecordsCollector();
                                                      var counter = 0;
                                                      foreach (var record in aadService.CollectAuditData())
                                                      {
                                                          repositoryWriter.Append(record);
                                                          counter++;
                                                      }

                                                      // Commits only when at least one record was
                                                      // appended; with no records the writer is disposed
                                                      // without a commit.
                                                      if (counter > 0)
                                                      {
                                                          repositoryWriter.Commit();
                                                      }
                                                      else
                                                      {
                                                          repositoryWriter.Dispose();
                                                      }

                                                      // Cleanup follows the write, so if collection or
                                                      // commit throws, no files are deleted in that run.
                                                      serviceRecordCookie.DeleteExpiredDumps();
                                                      restoreCookie.DeleteOldBatchFiles();
                                                  }, null); 
            workflow.AddWorkItem(workItem);
            return workflow;
        }

        private IAuditDataProvider<AzureAdChange> CreateServiceRecordsCollector()
        {
            Trace.TraceInformation("Data analysis approach.");
            return new TeamsRealTimeProvider(_scopeSettings, _shortTermArchivePath);
        }
    }
}
