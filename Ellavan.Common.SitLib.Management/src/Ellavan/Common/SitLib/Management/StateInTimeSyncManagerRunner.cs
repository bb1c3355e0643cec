/*
 * Runs a StateInTimeJob for one audited system and keeps the calling thread busy until stopped.
 * The constructor starts a config file watcher whose node updates each queue ProcessPendingCommand
 * on the thread pool. Start queues the initial sync and lookup, then loops, calling
 * UpdateStatusTime periodically and returning on cancellation. Dispose ends this by stopping the
 * watcher, calling the job's OnStart and setting the loop flag. Because the watcher runs from
 * construction, pending commands can be processed before Start is called.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Node;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.SitLib.Management.Common.IO;
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Management.Diagnostics;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;

namespace Ellavan.Common.SitLib.Management
{
    public class StateInTimeSyncManagerRunner : IDisposable
    {
        /// <summary>
        /// SPEC_INTERVAL counts loop passes, not milliseconds: a status update follows once the
        /// counter exceeds 300, which on the sleep path is about 301 one-second passes.
        /// </summary>
        const int SPEC_INTERVAL = 300;
        const int ONE_BY_ONE_INTERVAL = 300000;
        const int MSEC_IN_SEC = 1000;

        IConfigServer _configServer;

        /// <summary>
        /// Exit flag for the Start loop, set by Dispose or by a failed initial sync on a pool
        /// thread; volatile so the looping thread sees the change.
        /// </summary>
        volatile bool _isLiteMode = false;
        CancellationToken _cancellationToken;        

        ConfigFileWatcher _watger;
        StateInTimeJob _syncManager;

        public StateInTimeSyncManagerRunner(IConfigServer configServer, string auditedSystemId, IStorageSnapshotHandler ltaSnapshotReader, Func<CommonContainerConfiguration, IDatabaseSessionHandler> databaseManager, CancellationToken cancellationToken)
        {
            _configServer = configServer;
            _cancellationToken = cancellationToken;
            _watger = new ConfigFileWatcher(_configServer, auditedSystemId);
            _watger.Start(OnNodesUpdated);
            _syncManager = new StateInTimeJob(_configServer, auditedSystemId, ltaSnapshotReader, databaseManager, _cancellationToken);
        }

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(InitializeFileWatcher));

            // Starting at zero means the first status update waits for the counter to pass
            // SPEC_INTERVAL; on the wait-handle path that is the second pass.
            int seconds = 0;
            while (!_isLiteMode)
            {
                if (seconds > SPEC_INTERVAL)
                {
                    seconds = 0;
                    _syncManager.UpdateStatusTime();
                }

                // A default token can never be cancelled, so the loop could only end through
                // Dispose; it stops at once instead.
                if (_cancellationToken == CancellationToken.None)
                {
                    Trace.TraceWarning("CancellationToken cannot be empty.");
                    Stop();
                    return;                    
                }

                if (_cancellationToken.WaitHandle != null)
                {
                    Trace.TraceWarning($"Start waiting of Cancellation WaitHandle for {ONE_BY_ONE_INTERVAL} ms.");
                    _cancellationToken.WaitHandle.WaitOne(ONE_BY_ONE_INTERVAL);
                    // After each wait of up to 300000 ms (five minutes), the counter is pushed
                    // past SPEC_INTERVAL so the next pass calls UpdateStatusTime.
                    seconds = SPEC_INTERVAL + 1;
                }
                else
                {
                    Thread.Sleep(MSEC_IN_SEC);
                    seconds++;
                }

                if (_cancellationToken.IsCancellationRequested)
                {
                    Trace.TraceWarning("Cancellation was requested");
                    Stop();
                    return;
                }
            }
        }

        public void Stop()
        {
            Dispose();
        }

        /// <summary>
        /// Each node update queues its own call, so several ProcessPendingCommand calls can run on
        /// pool threads at the same time.
        /// </summary>
        void OnNodesUpdated(string nodeId, IACNode node)
        {
            // fire-and-forget
            _ = ThreadPool.QueueUserWorkItem(new WaitCallback(SynchronizeOnNodesUpdated));
        }

        /// <summary>
        /// The flag is set last, so a running Start loop only notices it after its current wait or
        /// sleep returns.
        /// </summary>
        public void Dispose()
        {
            _watger.Stop(OnNodesUpdated);
            _watger.Dispose();
            _syncManager.OnStart();
            _isLiteMode = true;
        }

        /// <summary>
        /// The initial sync finishes before the watcher's first lookup; any exception is traced and
        /// sets the exit flag, which ends Start without disposing the watcher.
        /// </summary>
        void InitializeFileWatcher(object o)
        {
            try
            {
                _syncManager.ExecuteSync();
                _watger.DoInitialLookup();
            }
            catch (Exception ex)
            {
                var message = $"Error has been occured during running StateInTime synchronizator. See more {ex}";
                Trace.TraceError(message);
                _isLiteMode = true;
            }
        }

        void SynchronizeOnNodesUpdated(object o)
        {
            _syncManager.ProcessPendingCommand();
        }
    }
}
