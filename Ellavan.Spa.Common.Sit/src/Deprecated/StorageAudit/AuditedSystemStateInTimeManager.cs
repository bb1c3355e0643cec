/*
 * Keeps one audited system's stored state-in-time record in line with its container configuration
 * and the snapshots that exist, and applies update commands that upload or delete database
 * sessions per container. Start loads containers and stored state, then runs a full snapshot sync
 * if no state exists or a run was left in progress. From then on a one-minute timer and
 * UpdateDisplayState re-sync, while Refresh turns a pending command into an ExecuteCommand run.
 * Sync, clear and command work each take a per-system handle from SitConfigurationSync, so they
 * don't run over each other. The containers, state and cancellation fields are shared by all these
 * paths and replaced as they run. In read-only mode Refresh does nothing and status, date-time and
 * merge writes are skipped, though ClearContainers still saves the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Spa.Common.Sit.Deprecated.Adapter;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.Common.Threading;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration;
using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;
using Ellavan.Spa.Common.Sit.Deprecated.Helpers;
using Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync;
using Ellavan.Spa.Common.Sit.Deprecated.StaticReports;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAudit
{
    using global::System.Timers;
    using global::Ellavan.AuditCore;

    internal class AuditedSystemStateInTimeManager : IAuditedSystemStateInTimeManager
    {
        /// <summary>
        /// Used only to build the StateInTimeConfigurator in the constructor.
        /// </summary>
        private readonly IConfigServer configServer;

        /// <summary>
        /// Parsed with new Guid each time a sync handle is made or containers are read, so a value
        /// that is not a GUID fails there with FormatException, which the public methods catch and
        /// log.
        /// </summary>
        private readonly string systemId;

        private readonly ITraceLogger traceLogger;

        /// <summary>
        /// Null until ReloadConfiguration first runs from Start or ExecuteCommand; later lookups by
        /// container Id in command handling and SynchronizeSnapshots read this list, not a fresh
        /// one.
        /// </summary>
        private IEnumerable<IContainerConfiguration> containers;

        /// <summary>
        /// Created once in the constructor; every read and write of the stored state and of the
        /// pending update command goes through it.
        /// </summary>
        private StateInTimeConfigurator configurator;

        /// <summary>
        /// In-memory copy of the stored state, replaced on each ReadState and changed in place
        /// before being written back; while null, GetStatus reports Stopped.
        /// </summary>
        private StateInTimeStateConfiguration state;

        private readonly ILongTermArchiveSnapshotReader longTermArchiveSnapshotReader;

        /// <summary>
        /// Called directly by GetSnapshotReader for command work and through CreateSnapshotReader,
        /// which adds the enabled checks, for snapshot syncs.
        /// </summary>
        private readonly Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> databaseSnapshotReaderFactory;

        private readonly IHealthLogger healthLogger;

        /// <summary>
        /// Replaced for each command run; Stop and RequestStop cancel whichever one was made last,
        /// and it stays null until the first command.
        /// </summary>
        private ICancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread, not on the caller of
        /// Start.
        /// </summary>
        private readonly Timer statusTimer;

        private readonly IBulkStateManagerProvider bulkStateManagerProvider;

        private readonly IRefrashableConfigurationProvider configurationProvider;

        /// <summary>
        /// Stored as the state Description when a command finishes with some session uploads
        /// reporting failure.
        /// </summary>
        private readonly string partialFailureDescription;

        /// <summary>
        /// Stored as the state Description when a command throws SitSessionImportFailureException.
        /// </summary>
        private readonly string importFailureDescription;

        private readonly bool readOnly;

        /// <summary>
        /// Volatile because Stop writes it on the caller's thread while the timer callback reads it
        /// on a pool thread; it keeps the callback's finally from restarting the timer after Stop.
        /// </summary>
        private volatile bool stopped;

        public AuditedSystemStateInTimeManager(
            IConfigServer configServer,
            string systemId,
            ILongTermArchiveSnapshotReader longTermArchiveSnapshotReader,
            Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> databaseSnapshotReaderFactory,
            IHealthLogger healthLogger,
            ITraceLogger traceLogger,
            IRefrashableConfigurationProvider configurationProvider,
            IBulkStateManagerProvider bulkStateManagerProvider,
            string partialFailureDescription,
            string importFailureDescription,
            bool readOnly)
        {
            this.configServer = configServer;
            this.systemId = systemId;
            this.longTermArchiveSnapshotReader = longTermArchiveSnapshotReader;
            this.databaseSnapshotReaderFactory = databaseSnapshotReaderFactory;
            this.healthLogger = healthLogger;
            this.traceLogger = traceLogger;
            this.readOnly = readOnly;
            this.configurationProvider = configurationProvider;
            this.bulkStateManagerProvider = bulkStateManagerProvider;
            // The configurator must exist before any other method runs, because ReadState,
            // UpdateState and the command reads all go through it.
            this.SetConfigurator(new StateInTimeConfigurator(this.systemId, readOnly, this.configServer, this.traceLogger));
            // 60000 ms is one minute; the timer is only created here and starts counting when
            // Start calls StartTimer.
            this.statusTimer = new Timer(60000d);
            this.statusTimer.Elapsed += this.OnStatusTimerElapsed;
            this.partialFailureDescription = partialFailureDescription;
            this.importFailureDescription = importFailureDescription;
        }

        /// <summary>
        /// Plain field accessors with no extra logic or locking.
        /// </summary>
        private IEnumerable<IContainerConfiguration> GetContainers()
        {
            return this.containers;
        }

        private void SetContainers(IEnumerable<IContainerConfiguration> value)
        {
            this.containers = value;
        }

        private StateInTimeConfigurator GetConfigurator()
        {
            return this.configurator;
        }

        private void SetConfigurator(StateInTimeConfigurator value)
        {
            this.configurator = value;
        }

        private StateInTimeStateConfiguration GetState()
        {
            return this.state;
        }

        private void SetState(StateInTimeStateConfiguration value)
        {
            this.state = value;
        }

        /// <summary>
        /// The Enabled check lets Start run again without touching a timer that is already
        /// counting.
        /// </summary>
        private void StartTimer()
        {
            if (!this.statusTimer.Enabled)
            {
                this.statusTimer.Start();
            }
        }

        private void StopTimer()
        {
            if (this.statusTimer.Enabled)
            {
                this.statusTimer.Stop();
            }
        }

        /// <summary>
        /// Any exception from the sync is logged here and not rethrown, so a failing sync never
        /// ends the periodic job.
        /// </summary>
        private void OnStatusTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                this.traceLogger.TraceVerbose("Begin UpdateStatusJob");
                // The timer is stopped while the sync runs and restarted in finally unless Stop
                // was called meanwhile. A sync that takes longer than a minute therefore never
                // overlaps with the next tick, and the timer restarts even if the sync throws.
                this.statusTimer.Stop();
                this.SynchronizeState();
                // Trace marker for the end of a successful tick; no value is returned.
                this.traceLogger.TraceVerbose("Return empty on reserved");
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(string.Format("Error in SIT Container-State Sync Job: {0}", arg));
            }
            finally
            {
                if (!this.stopped)
                {
                    this.statusTimer.Start();
                }
            }
        }

        /// <summary>
        /// Non-blocking sync used by the timer and UpdateDisplayState. It reads the state fresh,
        /// refreshes the provider and reads containers into a local list, so the containers field
        /// is left as it was. In write mode it then stores the whole state as Completed, whatever
        /// status was read, Failed included.
        /// </summary>
        private void SynchronizeState()
        {
            using (var singleInstance = SitConfigurationSync.CreateSitSyncHandle(new Guid(this.systemId)))
            {
                // A zero timeout means no waiting: if Start, a command or another sync holds this
                // system's handle, this round is skipped and the next tick tries again.
                if (!singleInstance.TryMakeSingleInstance(TimeSpan.Zero))
                {
                    this.traceLogger.TraceInformation("Sit synchronization: skip");
                    return;
                }

                this.SetState(this.GetConfigurator().ReadState());
                this.configurationProvider.Refresh();
                var containerConfigurationReader = new ContainerConfigurationReader(this.configurationProvider);
                var source = containerConfigurationReader.Read(new Guid(this.systemId));
                new SnapshotConfigurationSync(this.GetState(), this.readOnly, this.longTermArchiveSnapshotReader, this.GetSnapshotReaderFactory(), this.traceLogger).Synchronyze(source);
                // Read-only mode ends here, after the in-memory sync, with nothing written back.
                if (this.readOnly)
                {
                    return;
                }

                this.GetState().Status = StateInTimeState.Completed;
                this.GetConfigurator().UpdateState(this.GetState());
            }
        }

        /// <summary>
        /// Takes the same non-waiting handle as SynchronizeState and skips if it is busy. It then
        /// reloads the state, lets SnapshotConfigurationSync remove the given containers, and
        /// writes the whole state back; this write is not guarded by readOnly.
        /// </summary>
        private void ClearContainersCore(IEnumerable<Guid> containerIds)
        {
            using (var singleInstance = SitConfigurationSync.CreateSitSyncHandle(new Guid(this.systemId)))
            {
                if (!singleInstance.TryMakeSingleInstance(TimeSpan.Zero))
                {
                    this.traceLogger.TraceInformation("Sit synchronization: skip");
                    return;
                }

                this.SetState(this.GetConfigurator().ReadState());
                var snapshotConfigurationSync = new SnapshotConfigurationSync(
                    this.GetState(),
                    this.readOnly,
                    this.longTermArchiveSnapshotReader,
                    this.GetSnapshotReaderFactory(),
                    this.traceLogger);
                snapshotConfigurationSync.ClearContainers(containerIds);
                this.GetConfigurator().UpdateState(this.GetState());
            }
        }

        /// <summary>
        /// Clears stopped before starting the timer, so a tick already running after an earlier
        /// Stop restarts the timer in its finally. Any failure, such as a bad systemId, is logged
        /// by the outer catch and not rethrown.
        /// </summary>
        public void Start()
        {
            try
            {
                this.stopped = false;
                // The timer starts before the first sync; the first tick comes a minute later and
                // skips if this call still holds the handle.
                this.StartTimer();
                this.traceLogger.TraceVerbose("Starting " + this.systemId + " Audited System StateInTime Manager.");
                using (var singleInstance = SitConfigurationSync.CreateSitSyncHandle(new Guid(this.systemId)))
                {
                    // A timeout of -1 ms means wait with no time limit; the returned value is not
                    // checked, and the rest runs inside the using block either way.
                    singleInstance.TryMakeSingleInstance(new TimeSpan(0, 0, 0, 0, -1));
                    // Loads both the containers field and the state, which the check below and the
                    // sync both read.
                    this.ReloadConfiguration();
                    // A full synchronisation runs when no state exists yet, or when a previous run
                    // was left RunInProgress or StopInProgress. Otherwise Start only loads the
                    // state.
                    if (!this.GetConfigurator().HasStateConfiguration() || this.IsInProgress())
                    {
                        // Writes RunInProgress with an empty description straight away, so a crash
                        // mid-sync leaves an in-progress state that the next Start picks up again.
                        this.UpdateStatus(StateInTimeState.RunInProgress);
                        try
                        {
                            // Called directly, not through SynchronizeSnapshots, so a failure
                            // reaches the catch below and is saved as Failed.
                            new SnapshotConfigurationSync(this.GetState(), this.readOnly, this.longTermArchiveSnapshotReader, this.GetSnapshotReaderFactory(), this.traceLogger).Synchronyze(this.GetContainers());
                            // Completed is set only in memory here; MergeState below is what
                            // persists it.
                            this.GetState().Status = StateInTimeState.Completed;
                            // The provider is refreshed again so that MergeState uses the
                            // container ids configured now, which may differ from those read at
                            // reload.
                            this.configurationProvider.Refresh();
                            if (!this.readOnly)
                            {
                                // Only entries of containers still configured are replaced; see
                                // MergeState for how other containers' entries are kept.
                                this.MergeState(this.GetConfigurator(), this.GetState(), this.configurationProvider.GetConfiguration().Select(x => x.Id).ToList());
                            }
                        }
                        catch (Exception arg)
                        {
                            this.traceLogger.TraceError("SIT session execution: Error");
                            this.GetState().Status = StateInTimeState.Failed;
                            this.GetState().Description = arg.Message;
                            // The failure path merges the same way, so the Failed status and
                            // exception message reach the store as well.
                            this.configurationProvider.Refresh();
                            if (!this.readOnly)
                            {
                                this.MergeState(this.GetConfigurator(), this.GetState(), this.configurationProvider.GetConfiguration().Select(x => x.Id).ToList());
                            }
                        }
                    }
                }
            }
            catch (Exception arg2)
            {
                this.traceLogger.TraceError(
                    string.Format(
                        "Error While Committing StateInTime Configuration For {0} System. {1}",
                        this.systemId,
                        arg2));
            }
        }

        /// <summary>
        /// Does not wait for running work: a tick in progress finishes and then sees stopped, and a
        /// command stops only where its code checks the cancelled token.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.stopped = true;
                this.StopTimer();
                cancellationTokenSource?.Cancel();
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(
                    string.Format(
                        "Error While Stopping StateInTime Configuration For {0} System. {1}",
                        this.systemId,
                        arg));
            }
        }

        /// <summary>
        /// True only while the in-memory status is RunInProgress; StopInProgress and a null state
        /// both count as not running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this.GetStatus() == StateInTimeState.RunInProgress;
            }
        }

        private bool IsInProgress()
        {
            return IsInProgress(this.GetStatus());
        }

        /// <summary>
        /// Both RunInProgress and StopInProgress count, since either means a run did not reach a
        /// final status.
        /// </summary>
        private static bool IsInProgress(StateInTimeState status)
        {
            if (status == StateInTimeState.RunInProgress)
            {
                return true;
            }

            return status == StateInTimeState.StopInProgress;
        }

        /// <summary>
        /// Does nothing until a state has been read or in read-only mode. Otherwise it stamps local
        /// time into memory and persists only the date-time through the configurator, not the whole
        /// state.
        /// </summary>
        public void UpdateStatusDateTime()
        {
            try
            {
                if (this.GetState() != null)
                {
                    if (this.readOnly)
                    {
                        return;
                    }

                    var stateInTimeConfigurator = this.GetConfigurator();
                    var dateTime = this.GetState().StatusDateTime = DateTime.Now;
                    stateInTimeConfigurator.UpdateStatusDateTime(dateTime);
                }
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(
                    string.Format(
                        "Error while updating StateInTime status date-time. System: {0}. Exception: {1}",
                        this.systemId,
                        arg));
            }
        }

        /// <summary>
        /// Errors from the clear, including a bad systemId, are logged and not passed to the
        /// caller.
        /// </summary>
        public void ClearContainers(IEnumerable<Guid> containerIds)
        {
            try
            {
                this.ClearContainersCore(containerIds);
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(
                    string.Format(
                        "Error While clear containers from State In Time {0}. {1}",
                        this.systemId,
                        arg));
            }
        }
        
        /// <summary>
        /// Runs the timer's sync on the caller's thread; it can still be skipped if the handle is
        /// busy.
        /// </summary>
        public void UpdateDisplayState()
        {
            try
            {
                this.SynchronizeState();
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(
                    string.Format("Error While Updating {0} State In Time Display State. {1}", this.systemId, arg));
            }
        }
        

        /// <summary>
        /// Wraps the store write so that a failure is logged and Start or ExecuteCommand carry on
        /// with their work; the description is always reset to empty.
        /// </summary>
        private void UpdateStatus(StateInTimeState status)
        {
            try
            {
                if (!this.readOnly)
                {
                    this.UpdateStatus(status, string.Empty);
                }
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(
                    string.Format(
                        "Error while updating StateInTime status {0} System. {1}",
                        this.systemId,
                        arg));
            }
        }

        /// <summary>
        /// Changes Status and Description in memory and persists just those two values, leaving the
        /// rest of the stored state as it was. Nothing happens while no state has been read or in
        /// read-only mode.
        /// </summary>
        private void UpdateStatus(StateInTimeState newStatus, string newDescription)
        {
            if (this.GetState() == null || this.readOnly)
            {
                return;
            }

            var stateInTimeConfigurator = this.GetConfigurator();
            var stateInTimeStateConfiguration = this.GetState();
            var status = stateInTimeStateConfiguration.Status = newStatus;
            var description = stateInTimeStateConfiguration.Description = newDescription;
            stateInTimeConfigurator.UpdateState(status, description);
        }

        /// <summary>
        /// A null state, before any ReadState, reads as Stopped.
        /// </summary>
        private StateInTimeState GetStatus()
        {
            var stateInTimeStateConfiguration = this.GetState();
            if (stateInTimeStateConfiguration == null)
            {
                return StateInTimeState.Stopped;
            }

            return stateInTimeStateConfiguration.Status;
        }

        /// <summary>
        /// The provider is refreshed before the containers are read so the reader sees the latest
        /// configuration; the state is read afterwards from the configurator.
        /// </summary>
        private void ReloadConfiguration()
        {
            this.configurationProvider.Refresh();
            var containerConfigurationReader = new ContainerConfigurationReader(this.configurationProvider);
            this.SetContainers(containerConfigurationReader.Read(new Guid(this.systemId)));
            this.SetState(this.GetConfigurator().ReadState());
        }

        /// <summary>
        /// Runs one update command. If the in-memory status is RunInProgress, only a Stop command
        /// has an effect and any other is logged and dropped. Otherwise it waits for the handle,
        /// reloads everything, applies the command with a fresh cancellation token and records the
        /// outcome.
        /// </summary>
        private void ExecuteCommand(StateInTimeCommandConfiguration command)
        {
            this.traceLogger.TraceInformation(
                string.Format(
                    "IE received notification about State In Time config updated: {0}. Command: {1}.",
                    command.UpdateCommandIdentificator,
                    command.CommandName));
            // This check uses the state as last read, before the reload below, so it reflects the
            // most recent run known to this instance.
            if (this.IsRunning)
            {
                // The name is compared without case, so "STOP" or "stop" also cancel the running
                // command.
                if (command.CommandName.Equals("Stop", StringComparison.OrdinalIgnoreCase))
                {
                    this.traceLogger.TraceInformation("Override command received. Execution will be stopped.");
                    this.RequestStop();
                    return;
                }

                var text = string.Format(
                    "New update command: {0} which is different from current one: {1}. New one will be skipped",
                    command.UpdateCommandIdentificator,
                    this.GetState().UpdateCommandIdentificator);
                this.traceLogger.TraceError(text);
                // The health log entry is written only when the command names a container that is
                // in the current containers list.
                if (command.TryGetContainerId(out var containerId))
                {
                    var containerConfiguration =
                        this.GetContainers().FirstOrDefault(x => x.Id == containerId);
                    if (containerConfiguration != null)
                    {
                        this.healthLogger?.LogContainerError(text, (containerConfiguration.Id).ToString());
                    }
                }

                return;
            }

            using (var singleInstance =
                   SitConfigurationSync.CreateSitSyncHandle(new Guid(this.systemId)))
            {
                // Waits with no time limit (-1 ms); the result is not checked before continuing.
                singleInstance.TryMakeSingleInstance(new TimeSpan(0, 0, 0, 0, -1));
                this.ReloadConfiguration();
                // Persists RunInProgress before any work, so a concurrent Refresh sees IsRunning
                // and a Stop command can reach RequestStop.
                this.UpdateStatus(StateInTimeState.RunInProgress);
                this.cancellationTokenSource = new CancellationTokenSourceAdapter(new System.Threading.CancellationTokenSource());
                ICancellationToken token = this.cancellationTokenSource.Token;
                try
                {
                    // The flag is true when at least one session upload reported a failure without
                    // throwing; such a run ends Failed with the partial-failure description rather
                    // than Completed.
                    this.ApplyCommand(this.GetState(), command, token, out bool flag);
                    if (flag)
                    {
                        this.GetState().Status = StateInTimeState.Failed;
                        this.GetState().Description = this.partialFailureDescription;
                    }
                    else
                    {
                        this.GetState().Status = StateInTimeState.Completed;
                    }
                }
                catch (SitSessionImportFailureException)
                {
                    this.GetState().Status = StateInTimeState.Failed;
                    this.GetState().Description = this.importFailureDescription;
                }
                catch (OperationCanceledException ex4)
                {
                    if (this.GetState().Status != StateInTimeState.StopInProgress)
                    {
                        this.GetState().Description = ex4.Message;
                    }

                    this.GetState().Status = StateInTimeState.Stopped;
                }
                catch (Exception arg)
                {
                    this.traceLogger.TraceError(string.Format("SIT session execution error: {0}", arg));
                    this.GetState().Status = StateInTimeState.Failed;
                    this.GetState().Description = arg.Message;
                    // A health entry is written only when the command names a container: a
                    // container error if it is configured, a common error if not.
                    if (command.TryGetContainerId(out var containerId))
                    {
                        var text = "SIT :Cannot create snapshot due to error: " + arg.Message;
                        var containerConfiguration = this.GetContainers().FirstOrDefault(x => x.Id == containerId);
                        if (containerConfiguration != null)
                        {
                            this.healthLogger.LogContainerError(text, containerConfiguration.Id.ToString());
                        }
                        else
                        {
                            this.healthLogger.LogCommonError(text);
                        }
                    }
                }
                finally
                {
                    // SynchronizeSnapshots logs its own errors, so the command id and merge below
                    // still run after a failed sync.
                    this.SynchronizeSnapshots();
                    // The command id is recorded in memory whatever the outcome, and reaches the
                    // store through the merge that follows.
                    SaveCommandToState(this.GetState(), command);                    
                    this.configurationProvider.Refresh();
                    if (!this.readOnly)
                    {
                        this.MergeState(
                            this.GetConfigurator(),
                            this.GetState(),
                            this.configurationProvider.GetConfiguration().Select(x => x.Id).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Syncs snapshots against the containers field, not a freshly read list; any error is
        /// logged and swallowed so callers in finally blocks can go on.
        /// </summary>
        private void SynchronizeSnapshots()
        {
            try
            {
                var snapshotConfigurationSync = new SnapshotConfigurationSync(
                    this.GetState(),
                    this.readOnly,
                    this.longTermArchiveSnapshotReader,
                    this.GetSnapshotReaderFactory(),
                    this.traceLogger);
                this.configurationProvider.Refresh();
                snapshotConfigurationSync.Synchronyze(this.GetContainers());
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(string.Format("SIT synchronization error: {0}", arg));
            }
        }

        /// <summary>
        /// Hands SnapshotConfigurationSync a factory that returns null for containers lacking
        /// either enabled flag.
        /// </summary>
        private Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> GetSnapshotReaderFactory()
        {
            return this.CreateSnapshotReader;
        }

        /// <summary>
        /// Entry point for a changed command: does nothing in read-only mode or when no command is
        /// stored. Errors from it and from ExecuteCommand are logged here and not rethrown.
        /// </summary>
        public void Refresh()
        {
            try
            {
                if (this.readOnly)
                {
                    return;
                }

                if (!this.GetConfigurator().HasUpdateCommandConfiguration())
                {
                    this.traceLogger.TraceInformation("Configuration not found for:" + this.systemId);
                    return;
                }

                var commandConfiguration = this.GetConfigurator().ReadUpdateCommand();
                if (commandConfiguration == null)
                {
                    this.traceLogger.TraceInformation("Configuration not found for:" + this.systemId);
                    return;
                }

                // The comparer fills SnapshotsForUpload and SnapshotsForDelete from the
                // differences between the current state and the command.
                var stateInTimeConfigurationComparer = new StateInTimeConfigurationComparer();
                stateInTimeConfigurationComparer.IdentifyModifications(this.GetState(), commandConfiguration);
                // Uses the provider's configuration as of its last refresh; the provider is not
                // refreshed here.
                IEnumerable<Guid> list =
                    from x in
                        this.configurationProvider.GetConfiguration()
                    select x.Id;
                var enumerable = stateInTimeConfigurationComparer.SnapshotsForUpload.Select(x => x.ContainerGuid)
                    .Union(stateInTimeConfigurationComparer.SnapshotsForDelete.Select(x => x.ContainerGuid));
                // Example: if the command touches only container B while only A is configured, the
                // intersection is empty and no command runs. The snapshots are just re-synced and
                // the command id set in memory, without a store write here. An empty change set
                // takes the same path.
                if (!list.Intersect(enumerable).Any())
                {
                    this.traceLogger.TraceVerbose(
                        "All state had diff containers and not initiate.Simple check for the update state");
                    this.SynchronizeSnapshots();
                    SaveCommandToState(this.GetState(), commandConfiguration);
                    return;
                }

                this.ExecuteCommand(commandConfiguration);
            }
            catch (Exception arg)
            {
                this.traceLogger.TraceError(
                    string.Format(
                        "Error while Updating StateInTime Configuration For {0} System. {1}",
                        this.systemId,
                        arg));
            }
        }

        /// <summary>
        /// The order matters: the status is written first and the token cancelled after, so
        /// ExecuteCommand's cancellation handler sees StopInProgress and keeps the description.
        /// </summary>
        private void RequestStop()
        {
            this.UpdateStatus(StateInTimeState.StopInProgress);
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Changes only the in-memory state; a later merge or UpdateState persists it.
        /// </summary>
        private static void SaveCommandToState(
            StateInTimeStateConfiguration targetState,
            StateInTimeCommandConfiguration command)
        {
            targetState.UpdateCommandIdentificator = command.UpdateCommandIdentificator;
        }

        /// <summary>
        /// Reads the stored state fresh and swaps in only the listed containers' entries. Example:
        /// stored A,B, new A',C, ids [A,C] gives B,A',C, and B survives because it is not listed.
        /// Status, description, date-time and command id are then copied whole from newState before
        /// the full write.
        /// </summary>
        private void MergeState(
            IStateInTimeConfigurator stateConfigurator,
            StateInTimeStateConfiguration newState,
            List<Guid> containerIds)
        {
            if (this.readOnly)
            {
                return;
            }

            var stateInTimeStateConfiguration = stateConfigurator.ReadState();
            stateInTimeStateConfiguration.DatabaseContainers.RemoveAll(x => containerIds.Contains((x.ContainerGuid)));
            stateInTimeStateConfiguration.LongTermContainers.RemoveAll(x => containerIds.Contains((x.ContainerGuid)));
            stateInTimeStateConfiguration.DatabaseContainers.AddRange(
                newState.DatabaseContainers.Where(x => containerIds.Contains((x.ContainerGuid))));
            stateInTimeStateConfiguration.LongTermContainers.AddRange(
                newState.LongTermContainers.Where(x => containerIds.Contains((x.ContainerGuid))));
            stateInTimeStateConfiguration.Status = newState.Status;
            stateInTimeStateConfiguration.Description = newState.Description;
            stateInTimeStateConfiguration.StatusDateTime = newState.StatusDateTime;
            stateInTimeStateConfiguration.UpdateCommandIdentificator = newState.UpdateCommandIdentificator;
            stateConfigurator.UpdateState(stateInTimeStateConfiguration);
        }

        /// <summary>
        /// Compares the state with the command and logs each container to upload and delete before
        /// processing. hasFailures is set only when processing ends without an exception.
        /// </summary>
        private void ApplyCommand(
            StateInTimeStateConfiguration oldState,
            StateInTimeCommandConfiguration command,
            ICancellationToken token,
            out bool hasFailures)
        {
            var stateInTimeConfigurationComparer = new StateInTimeConfigurationComparer();
            traceLogger.TraceVerbose("Compared configurations!");
            traceLogger.TraceVerbose("oldState: " + oldState);
            traceLogger.TraceVerbose("commandConfiguration: " + command);
            stateInTimeConfigurationComparer.IdentifyModifications(oldState, command);
            var list = stateInTimeConfigurationComparer.SnapshotsForUpload;
            this.traceLogger.TraceInformation("Will remove container from state");
            list.ForEach(x => this.TraceUploadContainer(x));
            var snapshotsForDelete = stateInTimeConfigurationComparer.SnapshotsForDelete;
            traceLogger.TraceInformation("Will remove containers");
            snapshotsForDelete.ForEach(x => TraceDeleteContainer(x));
            ProcessContainers(list, snapshotsForDelete, oldState, token, out hasFailures);
        }

        /// <summary>
        /// Uploads run before deletes. Containers not in the containers list, and upload entries
        /// with no sessions, are passed over without a log. Any exception, cancellation included,
        /// stops the remaining containers and propagates, and hasFailures is then left unset.
        /// </summary>
        private void ProcessContainers(
            IEnumerable<StateInTimeContainerInfo> uploadContainers,
            IEnumerable<StateInTimeContainerInfo> deleteContainers,
            StateInTimeStateConfiguration currentState,
            ICancellationToken token,
            out bool hasFailures)
        {
            // One bulk initiator per container id, created on that container's first upload and
            // reused if the same container comes up again.
            var bulkInitiators = new Dictionary<Guid, IBulkInitiator>();
            var failed = false;
            try
            {
                uploadContainers.Where(sc => sc.Sessions.Any()).ToList().ForEach(
                    containerInfo =>
                    {
                        var containerConfiguration = this.GetContainers().FirstOrDefault(cc => cc.Id == containerInfo.ContainerGuid);
                        if (containerConfiguration != null)
                        {
                            if (!bulkInitiators.ContainsKey(containerConfiguration.Id))
                            {
                                bulkInitiators.Add(
                                    containerConfiguration.Id,
                                    this.bulkStateManagerProvider.GetBulkInitiator(containerConfiguration.Reporting));
                            }

                            this.UploadSessions(
                                this.GetSnapshotReader(containerConfiguration, currentState),
                                containerConfiguration,
                                containerInfo,
                                bulkInitiators[containerConfiguration.Id],
                                token,
                                out bool containerFailed);
                            // Sticky OR: once any container reports a failure the overall result
                            // stays true.
                            failed = failed || containerFailed;
                        }
                    });
                deleteContainers.ToList().ForEach(
                    containerInfo =>
                    {
                        var containerConfiguration = this.GetContainers().FirstOrDefault(cc => cc.Id == containerInfo.ContainerGuid);
                        if (containerConfiguration != null)
                        {
                            this.DeleteSessions(this.GetSnapshotReader(containerConfiguration, currentState), containerConfiguration, containerInfo, token);
                        }
                    });
            }
            finally
            {
                // Disposes every initiator created, also when an upload throws or is cancelled;
                // dispose errors are not rethrown.
                DisposeHelper.DisposeNoThrow(bulkInitiators.Values.Cast<IDisposable>());
            }

            hasFailures = failed;
        }

        /// <summary>
        /// Calls the factory directly, so command work gets a reader even for containers whose
        /// Reporting or StateInTime flag is off, unlike CreateSnapshotReader.
        /// </summary>
        private IAuditDatabaseSnapshotReader GetSnapshotReader(
            IContainerConfiguration containerConfiguration,
            StateInTimeStateConfiguration currentState)
        {
            return this.databaseSnapshotReaderFactory(containerConfiguration);
        }

        /// <summary>
        /// Uploads sessions in list order, ORing each session's failure flag into hasFailures. The
        /// token is checked after every session, so a cancel stops before the next one. Any
        /// exception is logged with the session time and rethrown, ending this container and the
        /// whole command.
        /// </summary>
        private void UploadSessions(
            IAuditDatabaseSnapshotReader reader,
            IContainerConfiguration containerConfiguration,
            StateInTimeContainerInfo containerInfo,
            IBulkInitiator bulkInitiator,
            ICancellationToken token,
            out bool hasFailures)
        {
            hasFailures = false;
            StateInTimeSessionInfo sessionInfo = null;
            foreach (var session in containerInfo.Sessions)
            {
                sessionInfo = session;
                try
                {
                    traceLogger.TraceInformation(string.Format("SIT x-session {0}...", sessionInfo.SessionDateTime));
                    reader.UploadContainerDatabaseSession(containerConfiguration, longTermArchiveSnapshotReader, sessionInfo.SessionDateTime, bulkInitiator, token, out bool sessionFailed);
                    hasFailures = hasFailures || sessionFailed;
                    token.ThrowIfCancellationRequested();
                    traceLogger.TraceInformation(string.Format("SIT x-session {0}... Success", sessionInfo.SessionDateTime));
                }
                catch (OperationCanceledException)
                {
                    traceLogger.TraceInformation(
                        string.Format("SIT x-session {0}... Cancelled", sessionInfo.SessionDateTime));
                    throw;
                }
                catch (Exception)
                {
                    traceLogger.TraceInformation(string.Format("SIT x-session {0}... Error", sessionInfo.SessionDateTime));
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes sessions in list order with the same cancel check after each one; there is no
        /// failure flag, so any error is logged with the session time and rethrown.
        /// </summary>
        private void DeleteSessions(
            IAuditDatabaseSnapshotReader reader,
            IContainerConfiguration containerConfiguration,
            StateInTimeContainerInfo containerInfo,
            ICancellationToken token)
        {
            StateInTimeSessionInfo sessionInfo = null;
            foreach (var session in containerInfo.Sessions)
            {
                sessionInfo = session;
                try
                {
                    traceLogger.TraceInformation(string.Format("SIT delete x-session {0}...", sessionInfo.SessionDateTime));
                    reader.DeleteContainerDatabaseSession(containerConfiguration, sessionInfo.SessionDateTime, token);
                    token.ThrowIfCancellationRequested();
                    traceLogger.TraceInformation(
                        string.Format("SIT delete x-session {0}... Success", sessionInfo.SessionDateTime));
                }
                catch (OperationCanceledException)
                {
                    traceLogger.TraceInformation(
                        string.Format("SIT delete x-session {0}... Cancelled", sessionInfo.SessionDateTime));
                    throw;
                }
                catch (Exception)
                {
                    traceLogger.TraceInformation(string.Format("SIT delete x-session {0}... Error", sessionInfo.SessionDateTime));
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns null unless both Reporting and StateInTime are enabled for the container.
        /// </summary>
        private IAuditDatabaseSnapshotReader CreateSnapshotReader(IContainerConfiguration containerConfiguration)
        {
            if (containerConfiguration.Reporting.Enabled && containerConfiguration.StateInTime.Enabled)
            {
                return this.databaseSnapshotReaderFactory(containerConfiguration);
            }

            return null;
        }

        /// <summary>
        /// Logs the container info's ToString text to the trace log.
        /// </summary>
        private void TraceUploadContainer(StateInTimeContainerInfo containerInfo)
        {
            this.traceLogger.TraceInformation(containerInfo.ToString());
        }

        private void TraceDeleteContainer(StateInTimeContainerInfo containerInfo)
        {
            this.traceLogger.TraceInformation(containerInfo.ToString());
        }
    }
}
