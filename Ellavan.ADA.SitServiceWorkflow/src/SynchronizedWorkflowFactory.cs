/*
 * Assembles the state-in-time service workflow for one scope. The constructor resolves the
 * repository, its config and log folders, and the updater settings. BuildWorkflow then adds work
 * items in this order: set the thread priority, apply retention to the two folders, and upload the
 * latest snapshot. A status item follows only when a session id was supplied. The upload step
 * handles its own failures: it logs them and clears the working folders rather than rethrowing.
 */
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Services;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Workflow.Common.Logging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.XmlFile;
using Ellavan.Auditing.DBReporting.Data;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditSystem.StateInTime.Data;
using System;
using System.Diagnostics;
using System.Threading;

internal sealed class SynchronizedWorkflowFactory
{
    private readonly ActiveDirectoryCommonSettings _activeDirectoryCommonSettings;
    private readonly ILogger _logger;
    private readonly string _uapFilesFolder;
    private readonly Repository _repository;
    private readonly StoragePaths _folderFactory;
    private readonly SitServiceUpdaterSettings _updaterSettings;
    private readonly string _tempFilesFolder;
    private readonly string _stateInTimeFilesFolder;

    /// <summary>
    /// sessionId is stored as _uapFilesFolder and later decides whether a status item is added;
    /// null or empty means none. Settings are loaded once here, so every workflow built by this
    /// instance uses that snapshot of them.
    /// </summary>
    public SynchronizedWorkflowFactory(ActiveDirectoryCommonSettings activeDirectoryCommonSettings, ILogger logger, string sessionId = null)
    {
        this._activeDirectoryCommonSettings = activeDirectoryCommonSettings;
        this._logger = logger;
        this._uapFilesFolder = sessionId;

        _repository = RepositoryFactory.CreateStaRepository(activeDirectoryCommonSettings.CommonSettings.AuditArchive, activeDirectoryCommonSettings.ScopeSettings);
        _folderFactory = new StoragePaths(this._repository.BaseDirectory);
        // The config folder serves as the temp-files folder and the log folder as the
        // state-in-time folder. Both are handed to retention and are cleaned after a failed
        // upload.
        _tempFilesFolder = _folderFactory.GetConfigFolder();
        _stateInTimeFilesFolder = _folderFactory.GetLogFolder();

        SitServiceSettingsStore sitServiceSettingsProvider = new SitServiceSettingsStore(this._repository.Common.SettingsDirectory);
        _updaterSettings = sitServiceSettingsProvider.LoadSettings();
    }

    public IWorkflow BuildWorkflow()
    {
        Ellavan.Auditing.Workflow.Workflow workflow = new Ellavan.Auditing.Workflow.Workflow(true);

        // Added first, ahead of retention and upload, so the priority change is the first step in
        // the workflow.
        ActionWorkItem setThreadPriorityWorkItem = new ActionWorkItem(SetThreadPriority);
        workflow.AddWorkItem(setThreadPriorityWorkItem);
        // Retention uses BdRetentionDays from the updater settings loaded in the constructor.
        RetentionWorkItem retentionWorkItem = new RetentionWorkItem(_tempFilesFolder, _stateInTimeFilesFolder, _repository, _updaterSettings.BdRetentionDays);
        workflow.AddWorkItem(retentionWorkItem);
        ActionWorkItem bdUpdateWorkItem = new ActionWorkItem(UpdateBulkdependenciesTables);
        workflow.AddWorkItem(bdUpdateWorkItem);
        if (!string.IsNullOrEmpty(_uapFilesFolder))
        {
            // The item manager hands the constructor a CompositeLoger, which is also an ILoggerReader.
            IWorkItem statusWorkItem = StatusActionFactory.CreateStatusWorkItem((ILoggerReader)_logger, _uapFilesFolder, _activeDirectoryCommonSettings.ScopeSettings.Name, ChangeProviderType.StateInTimeService);
            workflow.AddWorkItem(statusWorkItem);
        }

        return workflow;
    }

    /// <summary>
    /// The standard upload policy is always registered. A second rule is added only when plan
    /// integration is enabled for the scope's container and the license check passes. The latest
    /// snapshot is then uploaded once, with all registered rules.
    /// </summary>
    private void UpdateBulkdependenciesTables()
    {
        try
        {
            SnapshotUploadService collector = new SnapshotUploadService(_activeDirectoryCommonSettings, _updaterSettings, _logger);

            collector.AddUploadRule(new SnapshotUploadPolicy(_activeDirectoryCommonSettings.ScopeSettings, _activeDirectoryCommonSettings.CommonSettings));
            AicSettingsReader aicSettingsReader = new AicSettingsReader();
            // Because && short-circuits, the license verifier is created and run only when
            // integration is enabled.
            if (aicSettingsReader.IsPlanIntegrationEnabled(_activeDirectoryCommonSettings.ScopeSettings.ContainerId) &&
                IsAicLicenseValid(_activeDirectoryCommonSettings.ScopeSettings))
            {
                collector.AddUploadRule(new SnapshotUploaderFactory(_activeDirectoryCommonSettings.ScopeSettings, _activeDirectoryCommonSettings.CommonSettings));
            }

            collector.UploadLatestSnapshot();
        }
        catch (Exception ex)
        {
            // Any exception from building rules or uploading is absorbed here. It is traced,
            // recorded to the logger as a failure for this scope, and followed by cleanup of both
            // working folders, so nothing escapes to the workflow.
            Trace.TraceError(ResourceStrings.GetTertiaryText(), ex.ToString());
            _logger.LogRecord(new ServiceRecord(string.Format(ResourceStrings.GetTertiaryText(), ex.Message), _activeDirectoryCommonSettings.ScopeSettings.Name, Status.Failure, ChangeProviderType.StateInTime.ToString()));
            TempFilesCleaner.CleanTempFilesSafe(_tempFilesFolder);
            TempFilesCleaner.CleanTempFilesSafe(_stateInTimeFilesFolder);
        }
    }

    private bool IsAicLicenseValid(ScopeCommonSettings scopeCommonSettings)
    {
        // Verification is based on the audit archive from the common settings.
        AicLicenseVerifier aicLicenseVerifier = new AicLicenseVerifier(_activeDirectoryCommonSettings.CommonSettings.AuditArchive);
        return aicLicenseVerifier.Validate();
    }

    /// <summary>
    /// Reporting and state-in-time must both be enabled to get a SnapshotCalculator. Otherwise an
    /// EmptyContextHandler is returned, so the caller gets a non-null source either way.
    /// </summary>
    private IReadContextSource CreateStateInTimeCollector(DomainSnapshot snapshot, IOmitListProvider omitListProvider)
    {
        if (_activeDirectoryCommonSettings.ReportingSettings.Enabled && _activeDirectoryCommonSettings.AuditSystemCommonSettings.StateInTimeSettings.Enabled)
        {
            return new SnapshotCalculator(_logger, _activeDirectoryCommonSettings.ScopeSettings.Name, _repository.Common.SettingsDirectory, _repository.DataRiskAssessment, omitListProvider, snapshot.Storage.ObjectGuidStorage, snapshot.Storage.PrimaryGroupUsersStorage);
        }

        Trace.TraceInformation(Messages.SitCollectorDisabled);
        return new EmptyContextHandler();
    }

    private void SetThreadPriority()
    {
        // Priority is read and traced both before and after the assignment, so the log shows the
        // value actually in effect.
        ThreadPriority startPriority = Thread.CurrentThread.Priority;
        string startInfo = Messages.StateInTimeCurrentThreadPriority + startPriority.ToString();
        Trace.TraceInformation(startInfo);

        // The change applies to whichever thread is running this work item at the time.
        Thread.CurrentThread.Priority = _updaterSettings.ThreadPriority;

        ThreadPriority endPriority = Thread.CurrentThread.Priority;
        string endInfo = Messages.StateInTimeUpdateThreadPriority + endPriority.ToString();
        Trace.TraceInformation(endInfo);
    }
}
