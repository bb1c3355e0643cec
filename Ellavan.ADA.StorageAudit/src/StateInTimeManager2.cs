/*
 * Keeps the saved state-in-time snapshot state for one container configuration, identified by a
 * Guid parsed from containerConfigurationDataFile. Start reloads the containers and the saved
 * state. When no state exists or the saved status is InProgress or Cancelled, it resynchronizes
 * the databases and stores Working or Failed. Refresh reads a pending update command.
 * PerformCommand then either cancels the running command or runs the new one, uploading and
 * deleting sessions per container. Upload and delete events move sessions between the state's
 * DatabaseContainers and LongTermContainers lists, and the whole state is saved with the command
 * id afterwards.
 */
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.StorageAudit;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EllavanLogging = Ellavan.Auditing.Services.EllavanLogging;
using Resources = Ellavan.ADA.StorageAudit.Resources;

internal sealed class StateInTimeManager2 : IAuditedSystemStateInTimeManager
{
    #region Private fields

    private readonly IConfigServer configServer;
    private readonly string containerConfigurationDataFile;
    /// <summary>
    /// Container list loaded by ReadConfiguration; lookups by container Id in PerformCommand and
    /// ProcessCommandActions skip ids not found in it without any message.
    /// </summary>
    private IEnumerable<CommonContainerConfiguration> containers;
    private StateInTimeConfigurator configurator;
    /// <summary>
    /// In-memory state loaded by ReadConfiguration; SetState, the catch blocks and the uploader
    /// event handlers all change this one object before it is saved as a whole.
    /// </summary>
    private StateInTimeStateConfiguration stateConfiguration;
    private readonly ILongTermArchiveSnapshotReader snapshotReader;
    /// <summary>
    /// Factory for the per-container snapshot service; it is called directly when processing
    /// commands, and only for enabled containers when wrapped by CreateUploader.
    /// </summary>
    private readonly Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> createUploader;
    private readonly EllavanLogging.ILogger jobLogger;
    /// <summary>
    /// Replaced on each command run by PerformCommand; CancelCommand cancels whichever source was
    /// created last, and does nothing before the first run.
    /// </summary>
    private ICancellationTokenSource cancellationTokenSource;

    #endregion Private fields

    #region Constructors

    public StateInTimeManager2(IConfigServer configServer, string containerConfigurationDataFile, ILongTermArchiveSnapshotReader snapshotReader,
        Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> createUploader)
    {
        this.configServer = configServer;
        this.containerConfigurationDataFile = containerConfigurationDataFile;
        this.snapshotReader = snapshotReader;
        this.createUploader = createUploader;

        // The configurator reads and writes the saved state and the pending update command for
        // this configuration id.
        Configurator = new StateInTimeConfigurator(this.containerConfigurationDataFile, this.configServer);
    }

    #endregion Constructors

    #region Private Properties

    private IEnumerable<CommonContainerConfiguration> Containers
    {
        get => containers;
        set => containers = value;
    }

    private StateInTimeConfigurator Configurator
    {
        get => configurator;
        set => configurator = value;
    }

    private StateInTimeStateConfiguration StateConfiguration
    {
        get => stateConfiguration;
        set => stateConfiguration = value;
    }

    #endregion Private Properties

    #region Public Methods

    public void Start()
    {
        try
        {
            Trace.TraceInformation(Resources.Resources.StateInTimeConfigurationSyncStateConfigurationFmt, containerConfigurationDataFile);

            // Start and PerformCommand both wait, with no timeout, on a handle keyed by the same
            // configuration Guid before reading the configuration; new Guid throws FormatException
            // if the id is not a GUID string, which the outer catch only traces.
            using var sitConfigurationSync = SitConfigurationSync.CreateSitSyncHandle(new Guid(containerConfigurationDataFile));

            sitConfigurationSync.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

            ReadConfiguration();

            // Sync is needed when nothing is saved yet or the saved status is InProgress or
            // Cancelled; any other status, such as Working, Failed or Interrupted, leaves the
            // state untouched.
            if (!Configurator.HasStateConfiguration() || IsNeedSyncDatabase(State))
            {
                // This overwrites the saved status, so the decision above reads the status that was
                // loaded by ReadConfiguration before this call.
                SetState(StateInTimeState.InProgress);

                try
                {
                    // The parameterless SaveDatabaseSnapshotService passes CreateUploader as the
                    // factory, so containers whose reporting or state-in-time setting is off get a
                    // null reader.
                    var syncConfiguration = new SnapshotConfigurationSync(StateConfiguration, snapshotReader, SaveDatabaseSnapshotService());
                    syncConfiguration.Synchronyze(Containers);
                    StateConfiguration.Status = StateInTimeState.Working;

                    UpdateStateConfiguration(Configurator, StateConfiguration);
                }
                catch (Exception e)
                {
                    // The failure is stored as Failed with the exception message; Failed does not
                    // need sync, so a later Start does not retry.
                    Trace.TraceError(Resources.Resources.StateInTimeStateSynchronizationError, containerConfigurationDataFile, e.Message);
                    StateConfiguration.Status = StateInTimeState.Failed;
                    StateConfiguration.Description = e.Message;

                    UpdateStateConfiguration(Configurator, StateConfiguration);
                }
            }
        }
        catch (Exception e)
        {
            // Catches errors from handle creation, reading configuration and saving the failed
            // state; they are only traced.
            Trace.TraceError(Resources.Resources.StateInTimeStateSynchronizationError, containerConfigurationDataFile, e.Message);
        }
    }

    public void Stop()
    {
    }

    /// <summary>
    /// Reflects the in-memory status from the last read or SetState; with no state loaded, State
    /// yields Working, so this is false.
    /// </summary>
    public bool IsRunning => State == StateInTimeState.InProgress;

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Applies the static rule to the current in-memory State.
    /// </summary>
    private bool IsNeedSyncDatabase()
    {
        return IsNeedSyncDatabase(State);
    }

    /// <summary>
    /// Returns true for InProgress, which a completed run replaces with another status, and for
    /// Cancelled, set by CancelCommand; every other status returns false.
    /// </summary>
    private static bool IsNeedSyncDatabase(StateInTimeState state)
    {
        if (state == StateInTimeState.InProgress)
        {
            return true;
        }

        return state == StateInTimeState.Cancelled;
    }

    /// <summary>
    /// Writes the current UTC time through the configurator; calls made before any state has been
    /// read are ignored.
    /// </summary>
    public void UpdateStatusDateTime()
    {
        if (StateConfiguration is null)
        {
            return;
        }

        Configurator.UpdateStatusDateTime(DateTime.UtcNow);
    }

    /// <summary>
    /// Passing an empty description also clears any stored description, such as an earlier error
    /// message.
    /// </summary>
    private void SetState(StateInTimeState state)
    {
        SetState(state, string.Empty);
    }

    /// <summary>
    /// Updates the in-memory state and saves only status and description; does nothing if no state
    /// has been loaded.
    /// </summary>
    private void SetState(StateInTimeState state, string description)
    {
        if (StateConfiguration == null)
        {
            return;
        }

        StateConfiguration.Status = state;
        StateConfiguration.Description = description;

        Configurator.UpdateState(StateConfiguration.Status, description);
    }

    /// <summary>
    /// A missing state reads as Working, which makes IsRunning and IsNeedSyncDatabase(State) both
    /// false.
    /// </summary>
    private StateInTimeState State
    {
        get => StateConfiguration?.Status ?? StateInTimeState.Working;
    }

    /// <summary>
    /// Reloads containers and state from storage, replacing the in-memory objects; unsaved changes
    /// to the previous StateConfiguration are lost.
    /// </summary>
    private void ReadConfiguration()
    {
        ContainerConfigurationReader configurationReader = new(true);
        Containers = configurationReader.Read(new Guid(containerConfigurationDataFile));
        StateConfiguration = Configurator.ReadState();
    }

    /// <summary>
    /// Runs one update command. While a command is running, only a cancel is acted on and other
    /// commands are rejected and logged. Otherwise the command runs under the configuration handle
    /// and its outcome is saved.
    /// </summary>
    private void PerformCommand(StateInTimeCommandConfiguration command)
    {
        Trace.TraceInformation(Resources.Resources.StateInTimeSynchronizationCommandInfoFmt, command.UpdateCommandIdentificator, command.CommandName);

        // Checked before ReadConfiguration, so this uses the status held from the previous read or
        // SetState.
        if (IsRunning)
        {
            // Cancel is recognized by name, ignoring case, against the resource string.
            if (string.Equals(command.CommandName, Resources.Resources.StateInTimeSynchronizationCancelCommandName, StringComparison.OrdinalIgnoreCase))
            {
                Trace.TraceInformation(Resources.Resources.StateInTimeSynchronizationCancelInfoMessage);
                CancelCommand();

                return;
            }

            var reason = string.Format(Resources.Resources.AlreadyRunningSynchronizeDatabaseFmt, command.UpdateCommandIdentificator, StateConfiguration.UpdateCommandIdentificator);
            Trace.TraceError(reason);

            // The rejection also goes to the container's change log when the command names a
            // container present in Containers.
            if (command.TryGetContainerId(out var containerId))
            {
                var container = Containers.FirstOrDefault(c => c.Id == containerId);
                if (container != null)
                {
                    var jobLogger = new ChangeLogWriter(new(containerConfigurationDataFile), container.AuditSystemSettings.ContainerName);
                    jobLogger.LogRecord(new ServiceRecord(reason, null, EllavanLogging.Status.Error, ChangeProviderType.StorageAudit.ToString()));
                }
            }

            return;
        }

        var sitSyncHandle = SitConfigurationSync.CreateSitSyncHandle(new(containerConfigurationDataFile));

        try
        {
            sitSyncHandle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

            ReadConfiguration();

            SetState(StateInTimeState.InProgress);

            // A fresh source per run lets CancelCommand, reached through a later PerformCommand,
            // stop this run at its next cancellation check.
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;
            try
            {
                ProcessCommandActions(StateConfiguration, command, cancellationToken);
                StateConfiguration.Status = StateInTimeState.Working;
            }
            catch (OperationCanceledException)
            {
                // Status becomes Interrupted, replacing the Cancelled that CancelCommand saved,
                // and the databases are resynchronized.
                StateConfiguration.Status = StateInTimeState.Interrupted;
                SyncDatabases();
            }
            catch (Exception e)
            {
                // Any other failure becomes Failed with the message, goes to the named container's
                // change log if found, and triggers a resync; the exception is not rethrown.
                Trace.TraceError(Resources.Resources.AuditSystemStateInTimeComponentExecError, e);

                StateConfiguration.Status = StateInTimeState.Failed;
                StateConfiguration.Description = e.Message;

                if (command.TryGetContainerId(out var containerId))
                {
                    var container = Containers.FirstOrDefault(c => c.Id == containerId);
                    if (container != null)
                    {
                        var jobLogger = new ChangeLogWriter(new(containerConfigurationDataFile), container.AuditSystemSettings.ContainerName);
                        jobLogger.LogRecord(new ServiceRecord(Resources.Resources.StateInTimeExecutioErrorFmt + e.Message, null, EllavanLogging.Status.Error, ChangeProviderType.StorageAudit.ToString()));
                    }
                }

                SyncDatabases();
            }
            finally
            {
                // Runs on every outcome, so the command id and any sessions moved by uploader
                // events before a failure or cancel are saved.
                UpdateCommandIdentificator(StateConfiguration, command);
                UpdateStateConfiguration(Configurator, StateConfiguration);
            }
        }
        finally
        {
            // Releases the configuration handle only after the state has been saved.
            sitSyncHandle?.Dispose();
        }
    }

    /// <summary>
    /// Resynchronizes all containers with the current state; errors are traced at information level
    /// and swallowed, so the status already set is kept.
    /// </summary>
    private void SyncDatabases()
    {
        try
        {
            var syncConfiguration = new SnapshotConfigurationSync(StateConfiguration, snapshotReader, SaveDatabaseSnapshotService());

            syncConfiguration.Synchronyze(Containers);
        }
        catch (Exception ex)
        {
            Trace.TraceInformation(Resources.Resources.SynchronizitionErrorFmt, ex);
        }
    }

    /// <summary>
    /// Returns CreateUploader as a delegate, so a reader is created for a container only when
    /// SnapshotConfigurationSync invokes it.
    /// </summary>
    private Func<CommonContainerConfiguration, IAuditDatabaseSnapshotReader> SaveDatabaseSnapshotService()
    {
        return CreateUploader;
    }

    /// <summary>
    /// Only traces when no update command is pending; otherwise performs the command just read.
    /// </summary>
    public void Refresh()
    {
        if (!Configurator.HasUpdateCommandConfiguration())
        {
            Trace.TraceInformation(Resources.Resources.CommandForSynchStateInTimeNotFmt, containerConfigurationDataFile);
            return;
        }

        PerformCommand(Configurator.ReadUpdateCommand());
    }

    /// <summary>
    /// Cancelled is saved before the token is cancelled, so it is stored even if the running work
    /// has not yet seen the cancel.
    /// </summary>
    private void CancelCommand()
    {
        SetState(StateInTimeState.Cancelled);
        cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Applied in the finally of PerformCommand, so failed and cancelled commands are recorded too.
    /// </summary>
    private static void UpdateCommandIdentificator(StateInTimeStateConfiguration configuration, StateInTimeCommandConfiguration command)
    {
        configuration.UpdateCommandIdentificator = command.UpdateCommandIdentificator;
    }

    private static void UpdateStateConfiguration(IStateInTimeConfigurator configurator, StateInTimeStateConfiguration state)
    {
        configurator.UpdateState(state);
    }

    /// <summary>
    /// Compares the saved state with the command, uploads the sessions the comparer marks for
    /// upload, then deletes those marked for delete, container by container in list order.
    /// </summary>
    private void ProcessCommandActions(StateInTimeStateConfiguration state, StateInTimeCommandConfiguration command, ICancellationToken cancellationToken)
    {
        var comparer = new StateInTimeConfigurationComparer();

        Trace.TraceInformation(Resources.Resources.StateInTimeSessionsCompareWithConfigurationFmt);
        Trace.TraceInformation(Resources.Resources.StateInTimeSessionsInConfigurationFmt, state);
        Trace.TraceInformation(Resources.Resources.StateInTimeSessionsInStorageFmt, command);

        comparer.IdentifyModifications(state, command);

        var snapshotsForUpload = comparer.SnapshotsForUpload;

        Trace.TraceInformation(Resources.Resources.StateInTimeSnapshotForUploadFmt);
        snapshotsForUpload.ForEach(c => Trace.TraceInformation(c.ToString()));

        var snapshotsForDelete = comparer.SnapshotsForDelete;

        Trace.TraceInformation(Resources.Resources.StateInTimeSnapshotForDeleteFmt);
        snapshotsForDelete.ForEach(c => Trace.TraceInformation(c.ToString()));

        // Entries with no sessions are skipped before any handle is taken; the delete pass has no
        // such filter, so an empty entry still takes its handle and loops zero times.
        snapshotsForUpload
            .Where(c => c.Sessions.Any())
            .ToList()
            .ForEach(c =>
                {
                    var container = Containers.FirstOrDefault(b => b.Id == c.ContainerGuid);

                    if (container != null)
                    {
                        // Each container's work waits, with no timeout, on a handle keyed by its
                        // SQL Server instance, its database and the configuration id.
                        using var sitSyncHandle = CommonSitHelper.CreateSitSyncHandle(
                            container.ReportingSettings.SqlServerInstance,
                            container.ReportingSettings.Database,
                            new(containerConfigurationDataFile));

                        sitSyncHandle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                        // A new service with its own event handlers is built per container; the
                        // handlers change the shared state passed in.
                        var uploader = SaveDatabaseSnapshotService(container, state);
                        UploadContainerDatabaseSessions(uploader, container, c, cancellationToken);
                    }
                });

        snapshotsForDelete
            .ToList()
            .ForEach(c =>
                {
                    var container = Containers.FirstOrDefault(b => b.Id == c.ContainerGuid);

                    if (container != null)
                    {
                        using var sitSyncHandle = CommonSitHelper.CreateSitSyncHandle(
                            container.ReportingSettings.SqlServerInstance,
                            container.ReportingSettings.Database,
                            new(containerConfigurationDataFile));

                        sitSyncHandle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                        var uploader = SaveDatabaseSnapshotService(container, state);
                        DeleteContainerDatabaseSessions(uploader, container, c, cancellationToken);
                    }
                });
    }

    /// <summary>
    /// Wraps createUploader with handlers that keep the state's two lists in step. An uploaded
    /// session moves from the LongTermContainers entry to the DatabaseContainers entry, and a
    /// deleted session moves the other way.
    /// </summary>
    private AuditDatabaseSnapshotService SaveDatabaseSnapshotService(CommonContainerConfiguration container, StateInTimeStateConfiguration state)
    {
        var uploader = createUploader(container);

        // Adds the session to savedContainer unless one with the same SessionDateTime is there,
        // then removes every same-time session from processedContainer. For example, uploading a
        // 10:00 session for container X adds 10:00 once to X's database list and removes all 10:00
        // entries from X's long-term list. A missing container entry is skipped, not created.
        void restoreSwitchingDates(StateInTimeContainerInfo savedContainer, StateInTimeContainerInfo processedContainer, StateInTimeSessionInfo session)
        {
            if (savedContainer != null)
            {
                if (savedContainer.Sessions.All(s => s.SessionDateTime != session.SessionDateTime))
                {
                    Trace.TraceInformation(Resources.Resources.StateInTimeSynchronizationRestoreSnapshotMessage, session.SessionDateTime, savedContainer.ContainerGuid);
                    savedContainer.Sessions.Add(session);
                }
            }

            if (processedContainer != null)
            {
                var count = processedContainer.Sessions.RemoveAll(s => s.SessionDateTime == session.SessionDateTime);
                Trace.TraceInformation(Resources.Resources.StateInTimeSynchronizationRemoveSnapshotMessage, session.SessionDateTime, processedContainer.ContainerGuid, count);
            }
        }

        uploader.DatabaseSessionUploaded += (sender, args) =>
        {
            var savedContainer = state.DatabaseContainers
                .FirstOrDefault(c => c.ContainerGuid == args.ContainerId);

            var processedContainer = state.LongTermContainers
                .FirstOrDefault(c => c.ContainerGuid == args.ContainerId);

            restoreSwitchingDates(savedContainer, processedContainer, args.Session);
        };

        uploader.DatabaseSessionDeleted += (sender, args) =>
        {
            var savedContainer = state.LongTermContainers
                .FirstOrDefault(c => c.ContainerGuid == args.ContainerId);

            var processedContainer = state.DatabaseContainers
                .FirstOrDefault(c => c.ContainerGuid == args.ContainerId);

            restoreSwitchingDates(savedContainer, processedContainer, args.Session);
        };

        return uploader;
    }

    /// <summary>
    /// Uploads sessions in order and checks cancellation after each, so a cancel takes effect only
    /// once the current upload returns; sessions already uploaded stay recorded in state by the
    /// event handler.
    /// </summary>
    private void UploadContainerDatabaseSessions(AuditDatabaseSnapshotService uploader, CommonContainerConfiguration container, StateInTimeContainerInfo snapshots, ICancellationToken cancellationToken)
    {
        var session = default(StateInTimeSessionInfo);

        foreach (var nextSession in snapshots.Sessions)
        {
            session = nextSession;
            Trace.TraceInformation(Resources.Resources.StateInTimeUploadSessionMessage, session.SessionDateTime);
            uploader.UploadContainerDatabaseSession(container, snapshotReader, session.SessionDateTime, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Traces heap size before and after a forced full collection with pending finalizers run,
        // once per container after all its sessions.
        Trace.TraceInformation(string.Format(Resources.Resources.StateInTimeAfterProcessingMemoryConsumptionFmt, GC.GetTotalMemory(false)));
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Trace.TraceInformation(string.Format(Resources.Resources.StateInTimeAfterProcessingMemoryConsumptionAfterGCFmt, GC.GetTotalMemory(true)));
    }

    /// <summary>
    /// Same order as uploads, but the token is not passed to the delete call; it is checked only
    /// between sessions.
    /// </summary>
    private static void DeleteContainerDatabaseSessions(AuditDatabaseSnapshotService uploader, CommonContainerConfiguration container, StateInTimeContainerInfo snapshots, ICancellationToken cancellationToken)
    {
        var session = default(StateInTimeSessionInfo);

        foreach (var nextSession in snapshots.Sessions)
        {
            session = nextSession;
            Trace.TraceInformation(Resources.Resources.StateInTimeDeleteSessionMessage, session.SessionDateTime);
            uploader.DeleteContainerDatabaseSession(container, session.SessionDateTime);
            cancellationToken.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// Returns a reader only when both reporting and state-in-time are enabled for the container,
    /// otherwise null; no event handlers are attached here.
    /// </summary>
    private IAuditDatabaseSnapshotReader CreateUploader(CommonContainerConfiguration container)
    {
        return container.ReportingSettings.Enabled && container.AuditSystemSettings.StateInTimeSettings.Enabled
            ? createUploader(container)
            : null;
    }

    #endregion Private Methods
}
