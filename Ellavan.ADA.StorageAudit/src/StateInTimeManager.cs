/*
 * Builds two archive jobs, one from the AD connection setting and one from the GP setting, each
 * pairing a state manager with a change-log subscription, and starts each on a thread-pool thread
 * under a wait handle named from its connection id. Start then blocks its caller and, every five
 * minutes until disposal, runs UpdateStatusDateTime on each job under that same handle name. When
 * a subscription raises ChangeApplied with a database name, the job whose connection id matches
 * gets a Refresh queued on the thread pool. Dispose stops each job's manager and subscription and
 * then sets the flag that ends the Start loop.
 */
namespace Ellavan.ADA.StorageAudit
{
    using Ellavan.ADA.ActiveDirectory.DBReporting;
    using Ellavan.ADA.ActiveDirectory.Models;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.DBReporting;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.ADA.DBSchema;
    using Ellavan.ADA.GroupPolicy.DBReporting;
    using Ellavan.ADA.StorageAuditConfiguration;
    using Ellavan.ADA.Workflow.Common;
    using Ellavan.AuditCore;
    using Ellavan.AuditCore.ConfigServer;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.Common.Services.Threading;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class StateInTimeManager : IDisposable
    {
        private IConfigServer configServer;
        /// <summary>
        /// Volatile so the Start loop on one thread sees the flag that Dispose or Stop sets on
        /// another.
        /// </summary>
        private volatile bool isDisposed;
        /// <summary>
        /// Null until ReadSettings assigns the two jobs, so Dispose and UpdateStatusDateTime use ?.
        /// and do nothing before then.
        /// </summary>
        private IEnumerable<ArchiveJob> systemsStateInTime;

        private IEnumerable<ArchiveJob> CurrentSystemStateInTime
        {
            get { return this.systemsStateInTime; }
        }

        private void SetCurrentSystemStateInTime(IEnumerable<ArchiveJob> systemsStateInTime)
        {
            this.systemsStateInTime = systemsStateInTime;
        }

        public void Start()
        {
            this.ReadSettings();

            // The loop checks the flag only between sleeps, so Start can return up to five minutes
            // after Dispose.
            while (!this.isDisposed)
            {
                //use synchronization to prevent work with removed objects
                this.UpdateStatusDateTime();
                // 5 * 60 * 1000 ms is 300000 ms, or five minutes between status updates.
                Thread.Sleep(5 * 60 * 1000);
            }
        }

        public void Stop()
        {
            this.Dispose();
        }

        private void ReadSettings()
        {
            this.configServer = ConfigServerFactory.GetInstance();
            var connectionIdString = StateInTimeManagerSettings.ADConnectionId;

            var adLongTermArchiveReader = new ActiveDirectoryLongTermArchiveSnapshotReader();
            // Thread.CurrentThread is read each time the bulk-copy factory runs, so the manager
            // gets the priority of the thread creating it; the omit list is initialized first from
            // the database id and the audit system id.
            var adSnapshotService = new Func<CommonContainerConfiguration, AuditDatabaseSnapshotService>(
                flcc => new AuditDatabaseSnapshotService(f =>
                {
                    InitializationManager.InitializeOmitListManager(f.Id, flcc.AuditSystemSettings.Id);
                    return new ActiveDirectoryBulkCopyManager(f, Thread.CurrentThread.Priority);
                }));
            var adStateInTime = this.CreateStateInTimeManager(connectionIdString, adLongTermArchiveReader, adSnapshotService);

            var gpConnectionIdString = StateInTimeManagerSettings.GPConnectionId;
            var gpLongTermArchiveReader = new GroupPolicyLongTermArchiveSnapshotReader();
            // Unlike the AD service, no omit list is initialized before the GP bulk-copy manager
            // is created.
            var gpSnapshotService = new Func<CommonContainerConfiguration, AuditDatabaseSnapshotService>(
                flcc => new AuditDatabaseSnapshotService(f => new GroupPolicyBulkCopyManager(f)));
            var gpStateInTime = this.CreateStateInTimeManager(gpConnectionIdString, gpLongTermArchiveReader, gpSnapshotService);

            // Assigned only after both jobs exist, and their start runs are already queued by
            // then.
            this.SetCurrentSystemStateInTime(new[] { adStateInTime, gpStateInTime });
        }

        private ArchiveJob CreateStateInTimeManager(
            string adConnectionId,
            ILongTermArchiveSnapshotReader snapshotReader,
            Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> snapshotService)
        {
            var system = new ArchiveJob()
            {
                ConnectionId = adConnectionId,
                StateInTimeManager =
                    new StateInTimeManager2(this.configServer, adConnectionId, snapshotReader, snapshotService),
                ChangeLogManager = new JobSubscriptions(this.configServer, adConnectionId)
            };
            // Subscribed before the start run is queued, so any change applied once the
            // subscription starts reaches the handler.
            system.ChangeLogManager.ChangeApplied += activeDirectoryStateInTimeManager_ChangeApplied;

            // Runs on a pool thread, so ReadSettings returns without waiting for either job to
            // start.
            ThreadPool.QueueUserWorkItem(arg => this.RunSynchronized(system));
            return system;
        }

        private string GetMutexName(string connectionString)
        {
            var mutexName = connectionString;
            // The connection id alone yields the name, so the start run and every status update
            // for one connection wait on the same handle.
            return SynchronizationHelper.CreateGlobalWaitHandleName(mutexName);
        }

        private void RunSynchronized(ArchiveJob system)
        {
            // The manager starts before the subscription, so the refreshes that change events
            // trigger target a manager that has already started.
            void SynchronousRun()
            {
                system.StateInTimeManager.Start();
                system.ChangeLogManager.Start();
            }
            var mutex = this.GetMutexName(system.ConnectionId);
            SynchronizationHelper.SynchronousRun(SynchronousRun, mutex, false);
        }

        private void RefreshStateInTime(ArchiveJob system)
        {
            if (system == null)
                return;
            // Queued so the thread raising ChangeApplied does not wait for the refresh.
            ThreadPool.QueueUserWorkItem(arg => this.Refresh(system.StateInTimeManager));
        }

        private void Refresh(IAuditedSystemStateInTimeManager stateInTimeManager)
        {
            stateInTimeManager.Refresh();
        }

        private void activeDirectoryStateInTimeManager_ChangeApplied(string sitDatabaseName)
        {
            // Case-insensitive, so a database name "ABC" matches connection id "abc"; with no
            // match the result is null, which RefreshStateInTime ignores.
            var system = this.CurrentSystemStateInTime.FirstOrDefault(sys =>
                sys.ConnectionId.Equals(sitDatabaseName, StringComparison.OrdinalIgnoreCase));
            this.RefreshStateInTime(system);
        }

        private void StopTimerService(ArchiveJob system)
        {
            system.StateInTimeManager.Stop();
            // Unsubscribed before the subscription stops, so events it raises while stopping queue
            // no more refreshes.
            system.ChangeLogManager.ChangeApplied -=
                this.activeDirectoryStateInTimeManager_ChangeApplied;
            system.ChangeLogManager.Stop();
        }

        public void Dispose()
        {
            // ToList copies the jobs and they stop one after another, so with both managers still
            // running this can take ten minutes.
            this.systemsStateInTime?.ToList()?.ForEach(system =>
            {
                this.UpdateStateInTime(system);
            });

            // Set only after every job is stopped, so the Start loop can still run one status
            // update in the meantime.
            this.isDisposed = true;
        }

        private void UpdateStatusDateTime()
        {
            this.systemsStateInTime?.ToList()?.ForEach(this.UpdateStatusDateTime);
        }

        private void UpdateStatusDateTime(ArchiveJob system)
        {
            void update() => system.StateInTimeManager.UpdateStatusDateTime();
            var mutex = this.GetMutexName(system.ConnectionId);
            // Uses the same handle name as the start run, so a status update for a connection
            // waits while that connection's job is still starting.
            SynchronizationHelper.SynchronousRun(update, mutex, false);
        }

        private void UpdateStateInTime(ArchiveJob system)
        {
            this.StopTimerService(system);

            if (system.StateInTimeManager.IsRunning)
                Thread.Sleep(5 * 60 * 1000);
        }
    }
}
