/*
 * Runs the summary reporting pass for one container. For each scope it builds a component that
 * starts an external process, and may wrap it in account and tenant validators. After all
 * components finish, it aggregates their results and, unless an initial report is still needed,
 * starts the summary report workflow. The whole run is guarded by a named single instance, which
 * TrySynchronizeExecution acquires and Leave releases. When the license has expired, a
 * license-expired summary workflow runs instead and an error record is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.Common.Services.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.AuditCoreHelpers.Workflow;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.NationalClouds;

using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.AzureAdHelper;
using AuditRecord = Ellavan.Auditing.Services.EllavanLogging.ServiceRecord;

namespace Ellavan.O365.AzureAd.Workflow
{
	public class SummaryContainerWorkflow : ReportingContainerWorkflow
	{
		/// <summary>
		/// Wait timeout given to every per-scope component; the same value is also passed to the
		/// base class.
		/// </summary>
		private readonly TimeSpan _timeout;
		/// <summary>
		/// The name is built from the subsystem, "Summary" and the container id, so summary runs of
		/// different containers lock on different names.
		/// </summary>
		private readonly SingleInstance _instance;
		/// <summary>
		/// Stays null until NeedInitial is first read, then holds the cached answer for the life of
		/// this object.
		/// </summary>
		private bool? _needInitial;

		public SummaryContainerWorkflow(Guid containerId, TimeSpan waitTimeout) : base(containerId, TechnicalResources.ReportingWorkflowSubsystem, waitTimeout)
		{
			_timeout = waitTimeout;
			_instance = new SingleInstance($"{TechnicalResources.ReportingWorkflowSubsystem}.Summary.{containerId}");
		}

		/// <summary>
		/// Runs the license-expired summary workflow first, then logs one error whose text depends
		/// on whether the license manager reports a trial license.
		/// </summary>
		protected override void OnLicenseExpired()
		{
			var licenseKey = CommonContainerConfiguration.AuditSystemSettings;
			var licenseMgr = new LicenseManager(licenseKey.Id);
			IContainerLicenseExpiredSummaryWorkflowManager licenseExpiredWorkflow = new ContainerLicenseExpiredSummaryWorkflowManager(licenseKey, CommonContainerConfiguration.CommonSettings);
			licenseExpiredWorkflow.CreateLicenseExpiredWorkflow().Run();

			var errorString = (licenseMgr.Trial) ? Resources.Resources.TrialLicenseExpiredError : Resources.Resources.EnterpriseLicenseExpiredError;
			EventLogger.LogRecord(new AuditRecord(errorString, status: Status.Error, source: O365.AzureAdResources.CollectorResources.EventSource));
		}

		/// <summary>
		/// Builds the component for one scope: a process start info for this container and scope,
		/// plus a temp result file under the scope's base managed-object path.
		/// </summary>
		protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeSettings)
		{
			var process = ContainerWorkflowExecutionHelper.CreateProcessStartInfo(ContainerId, scopeSettings.Id);
			var shortTermPathManager = new RepositoryPathManager(scopeSettings.Id, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
			var longTermPathManager = new RepositoryPathManager(scopeSettings.Id, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
			var adPathManager = AzureAdCollectorSettingsManager.GetSettings(scopeSettings.Id, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);

			// For a scope whose initial completion is not recorded, NameConstants.InitialSuffix is
			// appended to the process arguments, so the launched process receives the initial
			// marker.
			if (!CompletionManager.IsInitialCompeleted(scopeSettings))
			{
				process.Arguments += NameConstants.InitialSuffix;
			}

			var component = new FileBasedWorkflowComponentWithResult(process,
				Common.Services.IO.FileHelper.CreateTempFileName(longTermPathManager.GetBaseManagedObjectPath()),
				scopeSettings.Id,
				_timeout,
				scopeName: scopeSettings.Name);

			// With DisableValidation set in the collector settings, the bare component is returned
			// and no account or tenant validator is created.
			if (adPathManager.DisableValidation)
			{
				return component;
			}

			var endpoints = ApiEndpointConfigFactory.Create(shortTermPathManager.GetAuditSystemPath(), scopeSettings.Id);
			var accountValidator = new AzureAccountValidator(scopeSettings, AzureApplicationType.CommandShellUser, endpoints, shortTermPathManager.GetConnectionCacheFile());
			// The tenant validator is given accountValidator.GetTenantName as a delegate, so it
			// obtains the tenant name from the account validator built just above.
			var tenantValidator = new TenantScopeValidator(longTermPathManager.GetAuditSystemPath(),
				scopeSettings.Id.ToString(),
				accountValidator.GetTenantName);

			return new Auditing.Workflow.ComponentModel.ValidatedProcessWorkflowComponent(component, new List<Auditing.Workflow.Interfaces.IValidator> { accountValidator, tenantValidator });
		}

		/// <summary>
		/// Computed lazily on first read and then cached; the cast requires CompletionManager to be
		/// an InitialCompletionManager, otherwise the getter throws InvalidCastException.
		/// </summary>
		public bool NeedInitial
		{
			get
			{
				if (!_needInitial.HasValue)
				{
					_needInitial = ContainerInitialReportHelper.IsNeedInitial((InitialCompletionManager)CompletionManager, CommonContainerConfiguration);

					Trace.TraceInformation($"NeedInitialReport:{_needInitial}");
				}

				return _needInitial.GetValueOrDefault();
			}
		}

		/// <summary>
		/// The base handler runs first. Everything after it is wrapped so that any exception is
		/// traced and logged as a warning instead of propagating out of the container run.
		/// </summary>
		protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
		{
			base.OnComponentsExecuted(results);

			try
			{
				// While an initial report is still needed, the method returns before aggregating
				// results, so the logger status is not updated and no summary is built.
				if (NeedInitial)
				{
					Trace.TraceInformation("No summary available for initial integration");
					return;
				}

				// The aggregated status updates the event logger. hasErrors is true only for
				// Failed and is passed on to the summary workflow.
				var status = ComponentsExecutionResultHelper.AggregateResults(results);
				EventLogger.UpdateStatus(WorkflowStatusConverter.GetLoggerStatus(status.Status));

				var hasErrors = status.Status == WorkflowComponentStatus.Failed;
				var workflowManager = new SummaryContainerWorkflowManager(CommonContainerConfiguration, EventLogger);
				workflowManager.CreateWorkflow(hasErrors).Run();
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to create summary reports for container:{0}. Error:{1}", CommonContainerConfiguration.AuditSystemSettings.ContainerName, ex);
				LogWarning("Failed to deliver summary reports. Error:" + ex.Message);
			}
		}

		/// <summary>
		/// Waits up to AzureAdContainerWorkflow.Timeout for the single instance. It returns true on
		/// success and throws TimeoutException instead of returning false.
		/// </summary>
		protected override bool TrySynchronizeExecution()
		{
			Trace.TraceInformation("Trying to create single instance :" + _instance.InstanceId + "...");
			bool result = _instance.TryMakeSingleInstance(AzureAdContainerWorkflow.Timeout);

			Trace.TraceInformation(string.Format("Single instance result: '{0}':{1}", _instance.InstanceId, result));
			if (result)
			{
				return true;
			}
			throw new TimeoutException("Can not create single instance " + _instance.InstanceId + ", reason: timeout. Expected timeout is 60000 miliseconds");
		}

		/// <summary>
		/// Disposes the single instance taken in TrySynchronizeExecution so the next summary run
		/// for this container can acquire it.
		/// </summary>
		protected override void Leave()
		{
			_instance.Dispose();
		}
	}
}
