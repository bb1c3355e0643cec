/*
 * Container workflow that runs no per-scope components. Its work happens before components
 * execute: unless the product is freeware, it loads the uploader settings and uploads a
 * state-in-time snapshot at the configured thread priority. If the upload reports success, it
 * synchronizes the state-in-time configuration. Errors are traced, and upload failures are also
 * logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;

using Ellavan.ADA.ActiveDirectory.DBReporting;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class StateInTimeSnapContainerWorkflow : AdContainerCommonWorkflow
	{
		public StateInTimeSnapContainerWorkflow(Guid containerId, string subsystemName, TimeSpan timeout)
			: base(
				containerId,
				new Guid(Ellavan.Auditing.Constants.SubsystemIDs.AD_Collector_Id),
				subsystemName,
				RepositoryHelper.ConstructStatusDirectoryPath(containerId, new Guid(Ellavan.Auditing.Constants.SubsystemIDs.AD_Collector_Id)),
				timeout)
		{
		}

		protected override void LogStop()
		{
			//  ignore
		}

		protected override Dictionary<WorkflowComponent, ScopeCommonSettings> CreateWorkflowComponents()
		{
			// An empty dictionary means the base has no scope components to run.
			return new Dictionary<WorkflowComponent, ScopeCommonSettings>(0);
		}

		protected override void OnComponentsExecuting()
		{
			if (IsFreeware)
				return;

			try
			{
				var auditSettingsManager = new SitUploaderSettingsManager(RepositoryFactory.CreateCommonRepository(this.CommonContainerConfiguration.CommonSettings.AuditArchive).SettingsDirectory);
				SitUploaderSettings uploaderSettings = auditSettingsManager.Load();
				
				// The helper returns false when uploading is disabled or no session update is
				// needed, and configuration sync is then skipped.
				if (!StateInTimeSnapshotUploadHelper.UploadSnapshot(this.CommonContainerConfiguration, uploaderSettings.UploaderThreadPriority))
				{
					return;
				}

				try
				{
					ADSitHelper.SynchronizeSitConfiguration(this.CommonContainerConfiguration);
				}
				catch (Exception exc)
				{
					Trace.TraceError(
						string.Format(Resources.Messages.SitStatisticsError, this.CommonContainerConfiguration.AuditSystemSettings.ContainerName, exc));
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(string.Format(Resources.Messages.SitUploaderErorr, ex));
				this.LogWarning(Resources.Messages.SqlUploadIssue + ex.Message, string.Empty);
			}

		}
	}
}
