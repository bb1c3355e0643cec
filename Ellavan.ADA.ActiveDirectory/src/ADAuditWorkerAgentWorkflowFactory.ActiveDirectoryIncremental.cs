/*
 * Builds the incremental Active Directory workflow, whose work items run in the order added: a
 * collector driven by a change handler, then retention of audit files, then a save of the
 * real-time collector settings. The builder's construction time becomes the stored last full
 * collection time. A snapshot time from shared settings is copied in when one exists. The
 * repository created in the constructor supplies both the directory that retention works on and
 * the directory holding the collector settings.
 */
using System;
using System.DirectoryServices;
using System.Diagnostics;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

internal sealed class ActiveDirectoryWorkflowBuilder
{
    private readonly ActiveDirectorySettings settings;
    private readonly string searchRoot;
    private readonly ILoggerManager daemonsLogsManager;
    private readonly ILogger messagesLogger;
    private readonly Repository repository;
    private readonly DateTime startTime;

    internal ActiveDirectoryWorkflowBuilder(ActiveDirectorySettings settings, string searchRoot, ILogger messagesLogger)
    {
        // Captured before any work item runs, so the saved collection time marks the start of this
        // run, not the moment the settings are written.
        startTime = DateTime.UtcNow;
        this.settings = settings;
        this.searchRoot = searchRoot;
        this.messagesLogger = messagesLogger;
        repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings.Name, settings.ScopeSettings.Id);
    }

    public IWorkflow BuildWorkflow()
    {
        Trace.TraceInformation(UntranslatableRes.WorkflowBuilding);
        var workflow = new Ellavan.Auditing.Workflow.Workflow(true);
        var handlerFabric = new ChangeHandlerFactory2(settings, searchRoot, messagesLogger);
        // The collector gets a wrapper around a delegate to CreateHandler instead of a handler
        // built here, so when the factory is called is left to LazyHandler.
        IChangeHandler handler = new LazyHandler(() => handlerFabric.CreateHandler());
        workflow.AddWorkItem(new CollectorWorkItem(null, handler));

        var settingsManager = new LogFilesRetentionManager(repository.RealTimeChangesDirectory, UntranslatableRes.ServiceMessagesLogFileName, UntranslatableRes.ServiceMessagesLogFileNameSearchPattern, false);
        var retentionPolicy = new ActiveDirectoryRetentionPolicy(settings, messagesLogger, settingsManager);
        // Added after the collector and before the settings update, so retention runs between
        // those two steps.
        workflow.AddWorkItem(new ActionWorkItem(retentionPolicy.PerformRetention));
        workflow.AddWorkItem(new ActionWorkItem(UpdateRealtimeSettings));
        Trace.TraceInformation(UntranslatableRes.WorkflowBuilt);
        return workflow;
    }

    /// <summary>
    /// Updates the real-time settings, storing the last collection time.
    /// </summary>
    private void UpdateRealtimeSettings()
    {
        CollectorSettings collectorSettings;
        // The settings are loaded, changed and saved back whole, so fields this method does not
        // touch keep their stored values.
        var collectorSettingsManager = new CollectorSettingsManager(repository.RealTimeDirectory);

        collectorSettings = collectorSettingsManager.LoadCollectorSettings();
        string message = string.Format(UntranslatableRes.TraceSetLastFullDataCollectionTimeToStartTimeFormat, startTime);
        Trace.TraceInformation(message);
        collectorSettings.LastFullDataCollectionTime = startTime;

        // The snapshot time is copied only when shared snapshot information exists and holds a
        // time other than DateTime.MinValue. Otherwise the previously saved TimeOfSnapshot stays,
        // and StateInTimeWorkflowFactory checks that value before it processes anything.
        if (Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation != null)
        {
            if (Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
            {
                message = string.Format(UntranslatableRes.TraceSetTimeOfSnapshotFromCommonSettingsFormat, Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot);
                Trace.TraceInformation(message);
                collectorSettings.TimeOfSnapshot = Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
            }
        }

        collectorSettingsManager.SaveCollectorSettings(collectorSettings);
    }   
}
