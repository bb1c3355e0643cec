/*
 * Keeps state-in-time containers up to date, both on a timer and whenever a managed plan is
 * renamed. Start hands the setup to Sit on the thread pool. Sit connects the rename subscription
 * to the manager's synchronous update, subscribes, runs one full check and then starts the timer.
 * Each tick stops the timer, runs the full check again and restarts the timer unless the service
 * has been disposed. Dispose detaches and unsubscribes, sets the disposed flag and stops the
 * timer.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.StorageAudit.Settings;
using Ellavan.Auditing.Services;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Timer = System.Timers.Timer;

namespace Ellavan.ADA.StorageAudit.RenameManagedPlan
{
    public class RenameStateInTimeService: IDisposable
	{
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so ticks run concurrently
        /// with Dispose.
        /// </summary>
        private readonly Timer mTimer;

        /// <summary>
        /// Marked volatile because Dispose writes it on one thread while the Elapsed handler reads
        /// it on another.
        /// </summary>
        private volatile bool mDisposed;

	    private readonly RenameManagedPlanSubscription mRenameMpSubscription = new RenameManagedPlanSubscription();
	    private readonly RenameStateInTimeManager mRenameStateInTimeManager = new RenameStateInTimeManager();

		public RenameStateInTimeService(int syncInterval)
		{
			// The interval is in milliseconds, and a System.Timers.Timer rejects an interval of
			// zero or less. The timer stays stopped until Sit starts it.
			mTimer = new Timer(syncInterval);
            mTimer.Elapsed += OnTimerEvent;
        }

        /// <summary>
        /// The timer is stopped while the check runs so that runs never overlap; finally restarts
        /// it even after an error, unless the service was disposed meanwhile.
        /// </summary>
        private void OnTimerEvent(object sender, ElapsedEventArgs e)
        {
            try
            {
                Trace.TraceInformation("RenameStateInTimeService.OnTimerEvent - Started.");
                mTimer.Stop();

                mRenameStateInTimeManager.CheckAndUpdateAllContainers();

                Trace.TraceInformation("RenameStateInTimeService.OnTimerEvent - Finished.");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error occurred in RenameStateInTimeService.OnTimerEvent: {0}", ex);
            }
            finally
            {
                if (!mDisposed)
                    mTimer.Start();
            }
        }

        private void StartTimer()
        {
            // The Enabled check makes a repeated start do nothing.
            if (!mTimer.Enabled)
                mTimer.Start();
        }

        private void StopTimer()
        {
            if (mTimer.Enabled)
                mTimer.Stop();
        }

        public void Start()
	    {
            // Start returns at once; subscribing and the first check run on the thread pool, so
            // failures there are only traced.
            ThreadPool.QueueUserWorkItem(Sit);
        }

        private void Sit(object state)
        {
            try
            {
                Trace.TraceInformation("RenameStateInTimeService.Sit - Started.");

                mRenameMpSubscription.CommandRaisedEvent += mRenameStateInTimeManager.UpdateStateInTimeSynchronous;
                mRenameMpSubscription.Subscribe();

                // The inner catch lets the timer start even when the first check fails; a failure
                // while subscribing goes to the outer catch and the timer never starts.
                try
                {
                    mRenameStateInTimeManager.CheckAndUpdateAllContainers();
                }
                catch (Exception checkEx)
                {
                    Trace.TraceError("Error occurred in RenameStateInTimeService::Sit: {0}", checkEx);
                }

                StartTimer();

            }
            catch (Exception ex)
            {
                Trace.TraceError("Error occurred in RenameStateInTimeService::Sit: {0}", ex);
            }
        }

        public void Dispose()
        {
            try
            {
                if (mRenameMpSubscription != null)
                {
                    // The handler is removed before unsubscribing so a late rename trigger cannot
                    // reach the manager.
                    mRenameMpSubscription.CommandRaisedEvent -= mRenameStateInTimeManager.UpdateStateInTimeSynchronous;
                    mRenameMpSubscription.Unsubscribe();
                }

                // The timer is stopped last; a tick already in progress can still finish but does
                // not restart it.
                mDisposed = true;
                StopTimer();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error occurred in PerformActionWithoutState::StopProcessAlerts: {0}", ex);
            }
        }
	}
}
