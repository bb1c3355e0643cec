/*
 * Uploads a state-in-time snapshot to the reporting database. It first checks that reporting and
 * state-in-time are enabled. It then raises or lowers the thread priority, checks the database
 * version, starts a storing session, and runs the name migration and cleanup. If the uploader says
 * a session update is needed, it takes each scope's incremental single-instance handle, cancelling
 * any incremental run that holds one. It then takes a lock for the database, releases the scope
 * handles, and uploads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Ellavan.ADA.ActiveDirectory.DBReporting;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.Auditing.Constants;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class StateInTimeSnapshotUploadHelper
	{
		public static bool UploadSnapshot(CommonContainerConfiguration commonContainerConfiguration)
		{
			// This overload keeps the caller thread's current priority.
			return UploadSnapshot(commonContainerConfiguration, Thread.CurrentThread.Priority);
		}

		public static bool UploadSnapshot(CommonContainerConfiguration commonContainerConfiguration, ThreadPriority threadPriority)
		{
			List<SingleInstance> handles = new List<SingleInstance>();

			try
			{
				// Either flag being off makes the method return false before the thread priority
				// or the database is touched.
				if (!commonContainerConfiguration.ReportingSettings.Enabled || !commonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
				{
					Trace.TraceInformation(Resources.Messages.SitUploadIsDisabled);
					return false;
				}

				var oldThreadPriority = Thread.CurrentThread.Priority;
				Trace.TraceInformation(Resources.Messages.SitThreadPriorityToSet + oldThreadPriority.ToString());
				// The new priority stays on the calling thread after the method returns.
				Thread.CurrentThread.Priority = threadPriority;
				Trace.TraceInformation(Resources.Messages.SitThreadPriorityHasSet + Thread.CurrentThread.Priority.ToString());

				ADSitHelper.ValidateDatabaseVersion(commonContainerConfiguration);
				var dbManager = new ActiveDirectoryBulkCopyManager(commonContainerConfiguration, threadPriority);
				dbManager.InitializeDatabaseStoringSession();

				MigrateStaNameFromGuidToName(commonContainerConfiguration);
				var sitUploader = new StateInTimeUploader(commonContainerConfiguration, dbManager, threadPriority);
				// Returning false here means no scope handle has been taken yet.
				if (!sitUploader.IsSessionUpdateRequired())
				{
					return false;
				}

				foreach (var scope in commonContainerConfiguration.ScopeCommonSettings)
				{
					// The name uses the same subsystem-and-instance string that
					// StateInTimeIncWorkflowExecutor passes to its base, plus the scope id.
					var handle =
						new SingleInstance(
							SynchronizationHelper.CreateGlobalWaitHandleName(string.Format(
									GlobalWaitHandleNames.SinTimeSyncMask,
									SubsystemIDs.ADCollectorSIT + "." + StateInTimeIncWorkflowExecutor.InstanceId,
									scope.Id)));
					// The handle is added before it is acquired, so the finally block releases
					// every handle created so far if a later step throws.
					handles.Add(handle);

					InterProcessCancellationTokenSource cancellationSource =
						new InterProcessCancellationTokenSource(
							string.Format(
								GlobalWaitHandleNames.StateInTimeCancellationTemplate,
								scope.Id));
					// A zero wait only tests the handle. If an incremental run holds it, that
					// scope's named token is cancelled, and the thread then blocks with no time
					// limit until the run lets go.
					if (!handle.TryMakeSingleInstance(0))
					{
						Trace.TraceInformation(Resources.Messages.SitCancelledByDcAndScopeId, scope.Id);
						cancellationSource.Cancel();
						handle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
					}
				}

				using (SingleInstance sitSyncHandle =
						ADSitHelper.CreateSitSyncHandle(
							commonContainerConfiguration.ReportingSettings.SqlServerInstance,
							commonContainerConfiguration.ReportingSettings.Database,
							new Guid(SubsystemIDs.AD_Collector_Id)))
				{
					// This waits with no time limit for the lock on this server and database.
					// While waiting it still holds every scope handle, so no incremental run can
					// start.
					sitSyncHandle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

					//Releasing handles to allow other threads do some action
					handles.ForEach(h => h.Dispose());
					handles.Clear();

					return sitUploader.Upload();
				}
			}
			finally
			{
				//Releasing handles to allow other threads do some action
				handles.ForEach(h => h.Dispose());
				handles.Clear();
			}
		}

		/// <summary>
		/// Two independent steps run here, and each traces its own failure. A failure in either one
		/// never stops the upload.
		/// </summary>
		private static void MigrateStaNameFromGuidToName(CommonContainerConfiguration commonContainerConfiguration)
		{
			try
			{
				new RenameStateInTimeManager().CheckAndUpdate(commonContainerConfiguration.Id.ToString());
			}
			catch (Exception exception)
			{
				Trace.TraceError(String.Format(Resources.Messages.SitMigrateStaNameFromGuidToNameErorr, commonContainerConfiguration.AuditSystemSettings.ContainerName, exception));
			}
			try
			{
				ADSitHelper.RemoveUnusedSessionItems(commonContainerConfiguration);
			}
			catch (Exception exception)
			{
				Trace.TraceError(String.Format(Resources.Messages.SitRemoveUnusedSessionItemsErorr, commonContainerConfiguration.AuditSystemSettings.ContainerName, exception));
			}

		}
	}
}
