/*
 * Keeps one container's stored state-in-time snapshot state in line with its audit database
 * configuration. ExecuteSync and the pending-command path both take a SitMutex keyed by the
 * container id. Under it they reload the container configurations and stored state through
 * SynchronyzeConfiguration, mark the state RunInProgress, run a synchronization and then write
 * back Completed, Failed or Stopped. DatabaseCommonContainers and StateConfiguration are shared
 * mutable properties, so SynchronyzeConfiguration must run before any step that reads them.
 * Command uploads and deletions also lock a second mutex per SQL server instance and database, and
 * their handler events edit the in-memory session lists that are later persisted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.SitLib.Management.Configuration;
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;

internal sealed partial class StateInTimeJob
{
    private readonly IConfigServer configServer;
    private readonly string id;
    private readonly Guid containerId;
    /// <summary>
    /// Token given at construction; it is passed to every SitMutex wait and is separate from the
    /// per-run token source below.
    /// </summary>
    private CancellationToken cancellationToken;
    private readonly IStorageSnapshotHandler storageSnapshotHandler;
    private readonly Func<CommonContainerConfiguration, IDatabaseSessionHandler> databaseSessionHandlerFactory;
    /// <summary>
    /// Created anew for each command run in StartDatabaseSnapshotSync and null until the first one,
    /// so StopStateInTimePipe cancels only the most recently created source.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    public StateInTimeJob(IConfigServer configServer, string id, IStorageSnapshotHandler storageSnapshotHandler, Func<CommonContainerConfiguration, IDatabaseSessionHandler> databaseSessionHandlerFactory, CancellationToken cancellationToken)
    {
        this.configServer = configServer;
        this.id = id;
        // Guid's string constructor throws for a null or non-GUID id, so construction fails unless
        // id is a GUID; containerId scopes the configuration query in SynchronyzeConfiguration.
        containerId = new Guid(id);
        this.storageSnapshotHandler = storageSnapshotHandler;
        this.databaseSessionHandlerFactory = databaseSessionHandlerFactory;
        this.cancellationToken = cancellationToken;

        // Built eagerly with the same id, so the updater property is set before any public method
        // runs.
        StateInTimeConfigurationUpdater = new StateInTimeConfigurationUpdater(this.id, configServer);
    }

    /// <summary>
    /// Filled only by SynchronyzeConfiguration; UploadSnapshot, DeleteSnapshot and the
    /// run-in-progress warning read it and need it loaded first.
    /// </summary>
    private IEnumerable<CommonContainerConfiguration> DatabaseCommonContainers { get; set; }

    private StateInTimeConfigurationUpdater StateInTimeConfigurationUpdater { get; set; }

    /// <summary>
    /// Null until SynchronyzeConfiguration reads the stored state; GetState then reports Scheduled,
    /// and UpdateState(state, message) writes nothing.
    /// </summary>
    private StateInTimeStateConfiguration StateConfiguration { get; set; }

    public string GetInstanceKey()
    {
        return id;
    }

    public void ExecuteSync()
    {
        try
        {
            Trace.TraceInformation("SIT instance container ({0}): starting", id);

            // Serializes this run against UpdateStatusTime and command processing for the same
            // container id.
            using (var mutex = SitMutex.Lock(id, cancellationToken))
            {
                // Asked before SynchronyzeConfiguration, whose ReadState stores a default state
                // when none exists.
                var hasStateConfiguration = StateInTimeConfigurationUpdater.HasStateConfiguration();
                SynchronyzeConfiguration();

                // The snapshots are synchronized when no stored state exists yet, or when the
                // stored status is Scheduled or StopInProgress. RunInProgress is set only after
                // this check, so IsStateUpdateSupported reads the stored value.
                if (!hasStateConfiguration || IsStateUpdateSupported())
                {
                    // Stores RunInProgress through the updater before the long synchronization, so
                    // the stored state shows the run while it executes.
                    UpdateState(StateInTimeState.RunInProgress);
                    try
                    {
                        SynchronyzeSnapshots();
                        StateConfiguration.Status = StateInTimeState.Completed;
                        StateInTimeConfigurationUpdater.UpdateState(StateConfiguration);
                    }
                    catch (Exception ex)
                    {
                        // A failed snapshot synchronization is stored as Failed with the exception
                        // message as description, and the exception is not rethrown.
                        Trace.TraceError("SIT instance container ({0}): {1}", id, ex.Message);
                        StateConfiguration.Status = StateInTimeState.Failed;
                        StateConfiguration.Description = ex.Message;

                        StateInTimeConfigurationUpdater.UpdateState(StateConfiguration);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors from the lock, the state check or from writing the failed state end here and
            // are only traced; no further state is written.
            Trace.TraceError("SIT instance container ({0}): {1}", id, ex.Message);
        }
    }

    public void OnStart()
    {
    }

    public void UpdateStatusTime()
    {
        using (var mutex = SitMutex.Lock(id, cancellationToken))
        {
            var stateInTimeConfigurationUpdater = StateInTimeConfigurationUpdater;
            if (stateInTimeConfigurationUpdater == null)
            {
                return;
            }

            // The stamp is taken in UTC.
            var dateTime = DateTime.UtcNow;
            stateInTimeConfigurationUpdater.UpdateStatusDateTime(dateTime);
        }
    }

    /// <summary>
    /// Reads only this instance's in-memory state, so before any state is loaded it reports
    /// Scheduled and returns false.
    /// </summary>
    public bool IsRunInProgress()
    {
        return GetState() == StateInTimeState.RunInProgress;
    }

    private bool IsStateUpdateSupported()
    {
        return IsStateUpdateSupported(GetState());
    }

    /// <summary>
    /// Worked cases: Scheduled returns true from its case, StopInProgress returns true through the
    /// default comparison, and RunInProgress, Completed, Failed or Stopped return false.
    /// </summary>
    private static bool IsStateUpdateSupported(StateInTimeState state)
    {
        switch (state)
        {
            case StateInTimeState.Scheduled:
                return true;
            default:
                return state == StateInTimeState.StopInProgress;
        }
    }

    private void UpdateState(StateInTimeState state)
    {
        UpdateState(state, String.Empty);
    }

    /// <summary>
    /// Sets status and description in memory, then persists just the status and message through the
    /// updater's two-argument overload rather than the whole configuration.
    /// </summary>
    private void UpdateState(StateInTimeState state, string message)
    {
        if (StateConfiguration == null)
        {
            return;
        }

        StateConfiguration.Status = state;
        StateConfiguration.Description = message;
        StateInTimeConfigurationUpdater.UpdateState(StateConfiguration.Status, message);
    }

    private StateInTimeState GetState()
    {
        // A missing state counts as Scheduled, which IsStateUpdateSupported accepts.
        return StateConfiguration?.Status ?? StateInTimeState.Scheduled;
    }

    private void SynchronyzeConfiguration()
    {
        Trace.TraceInformation("SIT instance container: synchronize state with database configuration");
        // Only containerId is passed as a scope; ToArray runs the query once, so later
        // FirstOrDefault lookups search the same materialized objects.
        DatabaseCommonContainers = CommonContainerConfigurationHelper.GetScopedItems(null,
                new[] {containerId}, null).Select(ToContainerConfiguration)
            .ToArray();

        StateConfiguration = StateInTimeConfigurationUpdater.ReadState();
    }

    private void StartDatabaseSnapshotSync(StateInTimeCommandConfiguration command)
    {
        Trace.TraceInformation("SIT instance container processing state in time update configuration - Started. Update id: '{0}'. Command: '{1}'", command.UpdateCommandIdentificator, command.CommandName);
        // Checked before taking the mutex and against the in-memory state, so a command that
        // arrives while this instance is running either stops that run or is rejected with a
        // warning.
        if (IsRunInProgress())
        {
            // An ordinal, case-insensitive match against the decoded name marks the state
            // StopInProgress and cancels the current token source, so the running synchronization
            // throws OperationCanceledException at its next check.
            if (command.CommandName.EqualsOrdinalIgnoreCase(StringDecoder.GetString(-226409071)))
            {
                Trace.TraceInformation(StringDecoder.GetString(-226409052));
                StopStateInTimePipe();
                return;
            }

            // Used only to find a container name for the warning; if TryGetContainerId fails the
            // id stays Guid.Empty, and when no container matches, the ?. yields null, which
            // string.Format prints as empty.
            var configurationContainerId = default(Guid);
            command.TryGetContainerId(out configurationContainerId);

            Trace.TraceWarning(string.Format(
                "SIT instance container: SQL server sessions delete Invalid operation. Update command id: '{0}'. There is an container configuration for processing for state in time configuration with the server '{1}'. Update command id: '{2}'",
                command.UpdateCommandIdentificator,
                DatabaseCommonContainers
                    .FirstOrDefault(c => c.Id == configurationContainerId)?.AuditSystemSettings
                    .ContainerName,
                StateConfiguration.UpdateCommandIdentificator));
            return;
        }

        using (var mutex = SitMutex.Lock(id, cancellationToken))
        {
            // Reloaded under the lock so the comparison starts from the current stored state and
            // container list.
            SynchronyzeConfiguration();
            UpdateState(StateInTimeState.RunInProgress);
            // A fresh source per run lets a stop command cancel just this run, while mutex waits
            // keep using the constructor token.
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                SynchronyzeDatabaseSnapshots(StateConfiguration, command, cancellationTokenSource.Token);
                StateConfiguration.Status = StateInTimeState.Completed;
            }
            catch (OperationCanceledException)
            {
                Trace.TraceInformation("SIT instance container: stopped state in time synchronization.");
                // After a cancel the state becomes Stopped and a full synchronization over all
                // loaded containers follows.
                StateConfiguration.Status = StateInTimeState.Stopped;
                SynchronyzeSnapshots();
            }
            catch (Exception ex)
            {
                Trace.TraceError("SIT instance container: {0}", ex);
                // Any other error also triggers the full synchronization, after the state is
                // marked Failed with its message.
                StateConfiguration.Status = StateInTimeState.Failed;
                StateConfiguration.Description = ex.Message;
                var configurationContainerId = default(Guid);
                command.TryGetContainerId(out configurationContainerId);
                Trace.TraceInformation("SIT instance container: synchronize databases ended with error");

                SynchronyzeSnapshots();
            }
            finally
            {
                // Runs for every outcome, Completed included: the command id is recorded and the
                // whole state configuration is written, even if the full synchronization in a
                // catch block threw.
                StateConfiguration.UpdateCommandIdentificator = command.UpdateCommandIdentificator;
                StateInTimeConfigurationUpdater.UpdateState(StateConfiguration);
            }
        }
    }

    private void SynchronyzeSnapshots()
    {
        try
        {
            // The synchronizer is built from the current state, the storage handler and the
            // filtered handler factory.
            var configurationSynchronization = new StateInTimeConfigurationSynchronizer(
                StateConfiguration, storageSnapshotHandler,
                WrapAuditDatabaseSnapshotHandlerFactory());
            configurationSynchronization.Synchronyze(DatabaseCommonContainers);
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is traced and swallowed so callers continue, including to the finally
            // block that stores the state.
            Trace.TraceInformation("SIT instance container: operation canceled: '{0}'", ex);
        }
    }

    private Func<CommonContainerConfiguration, AuditDatabaseSnapshotHandler> WrapAuditDatabaseSnapshotHandlerFactory()
    {
        // A container gets a database snapshot handler only when both reporting and state-in-time
        // are enabled for it; otherwise the factory returns null.
        return s => s.ReportingSettings.Enabled && s.AuditSystemSettings.StateInTimeSettings.Enabled ? new AuditDatabaseSnapshotHandler(databaseSessionHandlerFactory) : null;
    }

    public void ProcessPendingCommand()
    {
        // Without a pending update command nothing is read or locked.
        if (!StateInTimeConfigurationUpdater.HasUpdateCommandConfiguration())
        {
            Trace.TraceInformation("SIT instance container ({0}): skip processing state.", id);
            return;
        }

        StartDatabaseSnapshotSync(StateInTimeConfigurationUpdater.ReadUpdateCommand());
    }

    private void StopStateInTimePipe()
    {
        UpdateState(StateInTimeState.StopInProgress);
        // The ?. skips the cancel when no command run has created a source yet.
        cancellationTokenSource?.Cancel();
    }

    private void SynchronyzeDatabaseSnapshots(StateInTimeStateConfiguration stateConfiguration, StateInTimeCommandConfiguration command, CancellationToken cancellationToken)
    {
        var comparer = new StateInTimeConfigurationComparer();
        Trace.TraceInformation("SIT instance container: initand state in time container database configuration loading");
        Trace.TraceInformation("SIT instance container: data source - '{0}'", stateConfiguration);
        Trace.TraceInformation("SIT instance container: command - '{0}'", command);
        // The comparer derives, from the stored state and the command, which container sessions to
        // upload and which to delete.
        comparer.IdentifyModifications(stateConfiguration, command);
        var uploadsdSnapshotsCollection = comparer.SnapshotsForUpload;

        Trace.TraceInformation("SIT instance container: export information about modifications");
        uploadsdSnapshotsCollection.ForEach(s => Trace.TraceInformation(s.ToString()));

        var deletedSnapshotsCollection = comparer.SnapshotsForDelete;

        Trace.TraceInformation("SIT instance container: export information about deleted information");
        deletedSnapshotsCollection.ForEach(s => Trace.TraceInformation(s.ToString()));

        // Upload entries without sessions are skipped; all uploads run before any deletion, one
        // container at a time.
        uploadsdSnapshotsCollection.Where(s => CollectionExtensions.IsNotEmpty(s.Sessions))
            .ToList()
            .ForEach(UploadSnapshot);
        deletedSnapshotsCollection
            .ToList()
            .ForEach(DeleteSnapshot);

        // Ends the method body; the local functions below are reached only through the ForEach
        // calls above.
        return;

        // Each container gets a fresh handler whose events mirror every processed session into
        // stateConfiguration, so the state saved in the caller's finally lists what was actually
        // done.
        AuditDatabaseSnapshotHandler CreateSnapshotHandler()
        {
            var handler = new AuditDatabaseSnapshotHandler(databaseSessionHandlerFactory);
            // An uploaded session is added to the matching DatabaseContainers entry and removed
            // from the matching LongTermContainers entry.
            handler.DatabaseSessionUploaded += (s, e) =>
            {
                var mainCollection = stateConfiguration.DatabaseContainers.FirstOrDefault(d =>
                    d.ContainerGuid == e.ContainerId);
                var archiveCollection = stateConfiguration.LongTermContainers.FirstOrDefault(d =>
                    d.ContainerGuid == e.ContainerId);
                ModifyTemporary(mainCollection, archiveCollection, e.Session);
            };

            // A deleted session moves the other way: added to LongTermContainers and removed from
            // DatabaseContainers.
            handler.DatabaseSessionDeleted += (s, e) =>
            {
                var addedItem = stateConfiguration.LongTermContainers.FirstOrDefault(d =>
                    d.ContainerGuid == e.ContainerId);
                var deletedItem = stateConfiguration.DatabaseContainers.FirstOrDefault(d =>
                    d.ContainerGuid == e.ContainerId);
                ModifyTemporary(addedItem, deletedItem, e.Session);
            };

            return handler;
        }

        void UploadSnapshot(StateInTimeContainerInfo snapshot)
        {
            var configuration =
                DatabaseCommonContainers.FirstOrDefault(d =>
                    d.Id == snapshot.ContainerGuid);
            if (configuration == null)
            {
                return;
            }

            // Locks per database as instance plus underscore plus database name, for example SQL1
            // and Audit give SQL1_Audit; the wait uses the constructor token, so a stop command
            // does not abort it.
            using (var sitMutex =
                SitMutex.Lock(
                    configuration.ReportingSettings.SqlServerInstance + "_" +
                    configuration.ReportingSettings.Database, id, this.cancellationToken))
            {
                var handler = CreateSnapshotHandler();

                // The per-run token is checked after each session, so the session being uploaded
                // completes unless the handler observes the token itself, and remaining sessions
                // are abandoned.
                snapshot.Sessions.ToList().ForEach(sessionInfo =>
                {
                    Trace.TraceInformation("SIT instance container: session synchronyze '{0}'", sessionInfo.SessionDateTime);
                    handler.UploadContainerDatabaseSession(configuration, storageSnapshotHandler, sessionInfo.SessionDateTime,
                        cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                });

                Trace.TraceInformation($"SIT: before GC {GC.GetTotalMemory(false)}");
                // A blocking full collection runs after each container's uploads, with managed
                // memory traced before and after.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Trace.TraceInformation($"SIT: after GC {GC.GetTotalMemory(true)}");
            }
        }

        void DeleteSnapshot(StateInTimeContainerInfo snapshot)
        {
            var configuration =
                DatabaseCommonContainers.FirstOrDefault(d =>
                    d.Id == snapshot.ContainerGuid);
            if (configuration == null)
            {
                return;
            }

            using (var sitMutex =
                SitMutex.Lock(
                    configuration.ReportingSettings.SqlServerInstance + "_" +
                    configuration.ReportingSettings.Database, id, this.cancellationToken))
            {
                var handler = CreateSnapshotHandler();

                snapshot.Sessions.ToList().ForEach(sessionInfo =>
                {
                    Trace.TraceInformation("SIT instance container: session delete '{0}'", sessionInfo.SessionDateTime);
                    // Deletion takes no token; cancellation is seen only after each deleted
                    // session.
                    handler.DeleteContainerDatabaseSession(configuration, sessionInfo.SessionDateTime);
                    cancellationToken.ThrowIfCancellationRequested();
                });
            }
        }

        void ModifyTemporary(StateInTimeContainerInfo addedItem, StateInTimeContainerInfo deletedItem,
            StateInTimeSessionInfo @session)
        {
            // Adds only when no session with the same SessionDateTime exists, so repeated events
            // create no duplicates; a null entry means no container matched and that side is
            // skipped.
            if (addedItem != null && addedItem.Sessions.All(s => s.SessionDateTime != session.SessionDateTime))
            {
                Trace.TraceInformation("SIT count add '{0}' '{1}'", session.SessionDateTime, addedItem.ContainerGuid);
                addedItem.Sessions.Add(session);
            }

            if (deletedItem != null)
            {
                var deletedSessionCount =
                    deletedItem.Sessions.RemoveAll(s => s.SessionDateTime == session.SessionDateTime);
                Trace.TraceInformation("SIT count delete '{0}' '{1}' '{2}'", session.SessionDateTime, deletedItem.ContainerGuid, deletedSessionCount);
            }
        }
    }
}
