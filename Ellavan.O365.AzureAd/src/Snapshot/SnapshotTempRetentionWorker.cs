/*
 * Runs temporary-snapshot retention once on its own background thread: Start launches it,
 * ThreadFunc builds a SnapshotTempRetentionManager from the stored settings and calls Retention,
 * and any exception is traced rather than rethrown.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class SnapshotTempRetentionWorker
	{
		private readonly SnapshotTempRetentionSettings retentionSettings;

		private readonly Thread thread;

		public SnapshotTempRetentionWorker(SnapshotTempRetentionSettings settings)
		{
			retentionSettings = settings;
			// As a background thread it does not keep the process alive when the process exits.
			thread = new Thread(ThreadFunc)
			{
				IsBackground = true,
				Name = "AzureAd FileArchive Retention"
			};
		}

		private void ThreadFunc()
		{
			try
			{
				SnapshotTempRetentionManager snapshotTempRetentionManager = new SnapshotTempRetentionManager(retentionSettings);
				snapshotTempRetentionManager.Retention();
			}
			catch (Exception ex)
			{
				Trace.TraceError("Retention failed: " + ex);
			}
		}

		public void Start()
		{
			thread.Start();
		}

		public void Stop()
		{
			// Stop and Wait do nothing if the thread has already finished or was never started.
			if (thread.IsAlive)
			{
				thread.Abort();
			}
		}

		public void Wait(TimeSpan timeout)
		{
			if (thread.IsAlive)
			{
				thread.Join(timeout);
			}
		}
	}
}
