/*
 * Runs one Exchange snapshot pass as a work item. It first runs an event collection workflow built
 * from the collector settings stored in the short-term archive, then takes an Active Directory
 * snapshot. Only when the snapshot succeeds are both the snapshot time and the admin audit log
 * time in the Exchange data collection settings set to the shared snapshot time and saved.
 * Snapshot failures become service error records, one per entry in the snapshot's error log file
 * or one for an exception, and end the pass without touching the settings.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Exchange.ChangeProcessors;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;

internal sealed class ExchangeSnapshotWorkItem : WorkItem
{
    private readonly ExchangeSettings _settings;
    private readonly ILogger _logger;
    private readonly SettingsManager<ExchangeDataCollectionSettings> _exchangeDataCollectionSettingsManager;
    private readonly SnapshotInformationManager _snapshotInformationManager;

    public ExchangeSnapshotWorkItem(ExchangeSettings settings, SettingsManager<ExchangeDataCollectionSettings> exchangeDataCollectionSettingsManager, SnapshotInformationManager snapshotInformationManager, ILogger logger)
    {
        _settings = settings;
        _logger = logger;
        _exchangeDataCollectionSettingsManager = exchangeDataCollectionSettingsManager;
        _snapshotInformationManager = snapshotInformationManager;
    }

    public override void Process()
    {
        var eventSettings = new EventCollectorSettingsManager(_settings.CommonSettings.AuditArchive.ShortTermArchivePath, _settings.ScopeSettings.Name).GetSettings();
        // The options combine the summary collector options, derived from the audit system
        // settings and the stored event settings, with the summary reporting options, and skip
        // nothing.
        var settingsContainer = new DcOptionsContainer(EventCollectOptionsFactory.GetSummaryCollectorOptions(_settings.AuditSystemSettings, eventSettings),
                                                       EventCollectReportingOptionsFactory.GetSummaryCollectorOptions(),
                                                       SkipOption.None);

        var eventDataCollectionWorkflow = new EventWorkflowManager(_settings, settingsContainer, _logger).CreateWorkflow();

        eventDataCollectionWorkflow.Run();

        // A failed snapshot returns early, so the saved snapshot and admin audit log times stay as
        // they were.
        if (!CollectActiveDirectorySnapshot())
            return;

        // Loading before editing means the save writes back the stored settings with only these
        // two time fields changed, both set from the same shared snapshot time.
        _exchangeDataCollectionSettingsManager.Load();
        _exchangeDataCollectionSettingsManager.Settings.SnapshotSettings.TimeOfSnapshot = Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
        _exchangeDataCollectionSettingsManager.Settings.AdminAuditLogSettings.TimeWritten = Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
        _exchangeDataCollectionSettingsManager.Save();
    }

    private bool CollectActiveDirectorySnapshot()
    {
        try
        {
            ISnapshotInformation snapshot = ProviderSnapshotCollector.CollectActiveDirectorySnapshot(_settings.TaskInfo, _snapshotInformationManager);

            // A null snapshot counts as failure but is not logged here.
            if (null == snapshot)
                return false;

            // Errors recorded in the snapshot's log still count as success: each one is logged,
            // and true is returned.
            ProcessMessageLog(snapshot.ErrorLogName, _settings.TaskInfo.DomainName);

            return true;
        }
        catch (Exception ex)
        {
            Trace.TraceError(@"Failed to collect changes from domain controller " + _settings.TaskInfo.DomainName + @"due to the exception " + ex);
            LogErrorRecord(EllavanLoggingRecords.FailedCollectExchChanges);
        }

        return false;
    }

    private void ProcessMessageLog(string errorLogName, string domainName)
    {
        // A missing error log file is treated as having no recorded errors.
        if (!File.Exists(errorLogName))
            return;

        // Each entry read from the file becomes its own formatted error record, so three entries
        // produce three records.
        foreach (string item in new FileBasedCollection(errorLogName))
        {
            string error = item;
            Trace.TraceInformation(@"Message Log for " + errorLogName + @" " + domainName + @". Exception during data collection: " + error);
            LogErrorRecord(String.Format(EllavanLoggingRecords.FailedCollectExchChangesWithMessage, error));
        }
    }

    /// <summary>
    /// Every error record carries the task's domain, Error status and the native Active Directory
    /// provider type as its source.
    /// </summary>
    private void LogErrorRecord(string record)
    {
        _logger.LogRecord(new ServiceRecord(record,
                                               _settings.TaskInfo.DomainName,
                                               Status.Error,
                                               ChangeProviderType.ActiveDirectoryNative.ToString()));
    }
}
