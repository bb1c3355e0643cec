/*
 * Collects an Active Directory snapshot for a task's domain and copies its name, time and error
 * log name into the shared SnapshotInformation in Singleton<SuperSettings>.Instance.SharedData.
 * Both overloads take a SingleInstance lock named from
 * SuperSettings.IDActiveDirectorySnapshotCollector plus the domain name, so collections for one
 * domain do not overlap. On a failed collection the shared information is reset and the exception
 * rethrown.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Licensing;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System.Linq;

namespace Ellavan.ADA.Workflow.Common
{
	public sealed class ProviderSnapshotCollector
	{
		private readonly CTaskInfo _taskInfo;

		private static readonly TimeSpan CheckForNewSnapshotDelay = TimeSpan.FromMinutes(5);
		private ILogger logger;

		public ProviderSnapshotCollector(CTaskInfo taskInfo, ILogger logger)
		{
			_taskInfo = taskInfo;
			this.logger = logger;
		}

		private CTaskInfo GetTaskInfo()
		{
			return _taskInfo;
		}

		/// <summary>
		/// Waits with no time limit for the per-domain lock and then always collects a new
		/// snapshot.
		/// </summary>
		public static ISnapshotInformation CollectActiveDirectorySnapshot(CTaskInfo taskInfo)
		{
			Trace.TraceInformation("COLLECTING_SNAPSHOT_START" + taskInfo.DomainName);
			using (var snapshotSingleInstance = new SingleInstance(SuperSettings.IDActiveDirectorySnapshotCollector + taskInfo.DomainName))
			{
				Trace.TraceInformation(ResourceStrings.LookupString(2110818953));
				snapshotSingleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
				Trace.TraceInformation("Snapshot result has been got");
				try
				{
					var snapshot = new ActiveDirectorySnapshotCollector(taskInfo).Collect();
					WriteSnapshotInformation(taskInfo.ContainerId, snapshot, Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation);
					return snapshot;
				}
				catch
				{
					ResetSnapshotInformation(Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation);
					throw;
				}
			}
		}

		/// <summary>
		/// Tries the lock without waiting; if another collection holds it, waits for that one to
		/// finish and reuses the newest snapshot the provider lists from the moment waiting began,
		/// collecting a fresh snapshot only when none is found or the lock was free.
		/// </summary>
		public static ISnapshotInformation CollectActiveDirectorySnapshot(CTaskInfo taskInfo, SnapshotInformationManager snapshotInfoProvider)
		{
			ISnapshotInformation lastSnapshotInformation = null;
			Trace.TraceInformation("COLLECTING_SNAPSHOT_START");
			using (var snapshotSingleInstance = new SingleInstance(SuperSettings.IDActiveDirectorySnapshotCollector + taskInfo.DomainName))
			{
				// snapshot collection process has already been started in other thread -> then try to get the last snapshot
				if (!snapshotSingleInstance.TryMakeSingleInstance(TimeSpan.Zero))
				{
					Trace.TraceInformation("COUNTERS_AD_SNAPSHOT_RUNNING");

					// Recorded before waiting so that snapshots listed before the wait are not
					// reused; if waiting starts at time T, the range is T to DateTime.MaxValue and
					// its last entry is taken.
					var previousWaitTime = DateTime.UtcNow;
					// wait till snapshot collection is done and then get the last snapshot
					snapshotSingleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

					Trace.TraceInformation("COUNTERS_AD_SNAPSHOT_CHECK_DELAY", previousWaitTime);
					var snapshotInformation = snapshotInfoProvider.Range(previousWaitTime, DateTime.MaxValue);
					if (snapshotInformation.Any())
					{
						lastSnapshotInformation = snapshotInformation.Last();
						Trace.TraceInformation("COUNTERS_READ_RECENT_SNAPSHOT", lastSnapshotInformation.Name);
					}
					else
					{
						Trace.TraceWarning("COUNTERS_UANBLE_TO_GET_SNAPSHOT");
					}
				}

				// A reused snapshot is copied into shared data here, and the collection below is
				// then skipped.
				if (lastSnapshotInformation != null)
				{
					WriteSnapshotInformation(taskInfo.ContainerId, lastSnapshotInformation, Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation);
				}

				if (lastSnapshotInformation == null)
				{
					try
					{
						Trace.TraceInformation("COUNTERS_START_AD_SNAPSHOT");
						lastSnapshotInformation = new ActiveDirectorySnapshotCollector(taskInfo).Collect();
						Trace.TraceInformation("COUNTERS_SNAPSHOT_NAME", lastSnapshotInformation.Name);
						WriteSnapshotInformation(taskInfo.ContainerId, lastSnapshotInformation, Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation);
					}
					catch (Exception ex)
					{
						Trace.TraceError("COUNTERS_SNAPSHOT_COLLECT_ERROR", ex);
						ResetSnapshotInformation(Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation);
						throw;
					}
				}

				return lastSnapshotInformation;
			}
		}

		private static void WriteSnapshotInformation(Guid taskId, ISnapshotInformation snapshot, SnapshotInformation snapshotInformation)
		{
			WriteSnapshotInformation(snapshotInformation, snapshot.Name, snapshot.TimeOfSnapshot, snapshot.ErrorLogName);
		}

		/// <summary>
		/// Leaves an empty name, the current UTC time and an empty error log name, so
		/// LicenseHandler's snapshot check rejects the shared information until a later collection
		/// succeeds.
		/// </summary>
		private static void ResetSnapshotInformation(SnapshotInformation snapshotInformation)
		{
			WriteSnapshotInformation(snapshotInformation, string.Empty, DateTime.UtcNow, string.Empty);
		}

		private static void WriteSnapshotInformation(SnapshotInformation snapshotInformation, string name, DateTime timeOfSnapshot, string errorLogName)
		{
			snapshotInformation.Name = name;
			snapshotInformation.TimeOfSnapshot = timeOfSnapshot;
			snapshotInformation.ErrorLogName = errorLogName;
		}
	}
}
