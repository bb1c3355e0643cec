/*
 * Coordinates an Exchange Online audit run for one container. For each scope it builds a
 * process-backed component that writes its result to a temp file under the scope's short-term
 * archive path, and wraps it with a tenant scope validator. Once all components finish, the scope
 * results are folded into one status that updates the event logger. The Exchange workflow then
 * runs, the mailbox audit workflow runs when its settings are enabled, and a State-In-Time
 * snapshot is uploaded. Failures in these steps are logged as warnings rather than thrown. On
 * license expiry it runs expiration actions and logs a warning.
 */
namespace Ellavan.O365.ExchangeReportingLibrary
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using Ellavan.AuditCoreHelpers;
  using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
  using Ellavan.Auditing.Services.EllavanLogging;
  using Ellavan.Auditing.Workflow;
  using Ellavan.Auditing.Workflow.Interfaces;
  using Ellavan.Auditing.Workflow.ComponentModel;
  using Ellavan.O365.MailboxAudit;
  using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
  using Ellavan.Common.Services;
  using Ellavan.Common.Services.IO;
  using Ellavan.O365.ExchangeAuditServices.Validation;
  using Ellavan.O365.ExchangeOnline;
  using Ellavan.O365.ExchangeOnline.StateInTime;
  using Ellavan.O365.ExchangeOnlineResources;

  /// <summary>
  /// Exchange Online Audit container workflow
  /// </summary>
  public class ReportingContainerWorkflow : ExchangeOnlineContainerWokflow
  {
    /// <summary>
    /// Workflow timeout
    /// </summary>
    private readonly TimeSpan componentWaitTimeout;

    /// <summary>
    /// <see cref="T:ReportingContainerWorkflow" /> constructor
    /// </summary>
    /// <param name="containerId">Container identifier</param>
    /// <param name="waitTimeout">Single audit item audit wait timeout</param>
    public ReportingContainerWorkflow(Guid containerId, TimeSpan waitTimeout) : base(containerId, MessageResources.GetTitleText(), waitTimeout)
    {
      // The same timeout goes to the base and is kept here, so every per-scope component gets this
      // wait limit.
      this.componentWaitTimeout = waitTimeout;
    }

    /// <summary>
    /// Invoked when license has expired during Component processing.
    /// All Components after this execution will be skipped.
    /// </summary>
    protected override void OnLicenseExpired()
    {
      new LicenseExpirationActions(this.CommonContainerConfiguration.AuditSystemSettings, this.CommonContainerConfiguration.CommonSettings).PerformAllActions().Run();

      // The message depends on the license manager for this audit system id: a trial license logs
      // O365EC005 (free license), and any other license logs O365EC002.
      this.EventLogger.LogRecord(new ServiceRecord(!new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseManager(this.CommonContainerConfiguration.AuditSystemSettings.Id).Trial ? CollectorsEventLogMessages.O365EC002_Exchange_Online_data_collection_is_not_performed_because_the_license_has_expired : CollectorsEventLogMessages.O365EC005_Exchange_Online_data_collection_is_not_performed_because_the_free_license_has_expired, null, Status.Warning, CollectorResources.EventSource));
    }

    /// <summary>
    /// Create workflow component for scopeItem
    /// </summary>
    /// <param name="scope">Scope to create</param>
    /// <returns></returns>
    protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scope)
    {
      // The paths are derived from the scope id and the short-term archive path; both the artifact
      // file and the collector path used below come from this manager.
      var repositoryPathManager = new RepositoryPathManager(scope.Id, this.CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
      // Each component gets a fresh temp file name under the scope's base managed object path to
      // write its result into.
      var artifactFilePath = FileHelper.CreateTempFileName(repositoryPathManager.GetBaseManagedObjectPath());
      // The process start info is built from the container and scope ids, and the component waits
      // for that process up to componentWaitTimeout.
      var component = new FileBasedWorkflowComponentWithResult(
        ContainerWorkflowExecutionHelper.CreateProcessStartInfo(this.ContainerId, scope.Id, false),
        artifactFilePath,
        scope.Id,
        this.componentWaitTimeout,
        scope.Name);

      // The "N" format gives the scope id as 32 hex digits without hyphens; the tenant name is
      // resolved from the scope's account info under the collector path.
      var componentValidator = new TenantScopeValidator(repositoryPathManager.GetCollectorPath(), scope.Id.ToString("N"),
        new AccountTenantResolver(repositoryPathManager.GetCollectorPath()).GetTenantName(scope.AccountInfo));

      // The wrapper, not the raw component, is returned, so the validator list applies to the
      // process run.
      var validatedComponent = new ValidatedProcessWorkflowComponent(component, new List<IValidator>() { componentValidator });

      return validatedComponent;
    }

    /// <summary>
    /// Log audit start
    /// </summary>
    protected override void LogStart()
    {
      this.EventLogger.LogStart();
    }

    /// <summary>
    /// Log audit stop
    /// </summary>
    protected override void LogStop()
    {
      this.EventLogger.LogStop();
    }

    /// <summary>
    /// Handles components execution results
    /// </summary>
    /// <param name="results">Scopes execution results</param>
    protected void OnComponentExecutedInternal(IEnumerable<ScopeItemWorkflowExecutionResult> results)
    {
      // Many per-scope results collapse into one aggregate status.
      var result = ComponentsExecutionResultHelper.AggregateResults(results);

      var status = result.Status;
      
      this.EventLogger.UpdateStatus(WorkflowStatusConverter.GetLoggerStatus(status));

      // Only the Incompleted status counts as a collector failure, and this flag is passed to both
      // follow-up workflows.
      var dataCollectorFailed = status == WorkflowComponentStatus.Incompleted;
      // Exceptions are collected so that a failure in one workflow does not stop the next step.
      var exceptions = new List<Exception>();

      try
      {
        new ExchangeWorkflowFactory2(this.CommonContainerConfiguration, this.EventLogger).CreateExchangeWorkflow(dataCollectorFailed).Run();
      }
      catch (Exception exception)
      {
        Trace.TraceError("Common configuration was not updated. Reason: {0}", exception);
        exceptions.Add(exception);
      }
      

      // The updater fills in these settings for this container, and the mailbox audit workflow
      // runs only if Enabled is true afterwards.
      var s = new NombaOnlineAuditSystemSettings();
      var updater = new NombaOnlineAuditSystemUpdater(this.ContainerId);
      updater.UpdateNombaAuditSystem(s);
      if (s.Enabled)
      {
        try
        {
          new ExchangeWorkflowFactory2(this.CommonContainerConfiguration, this.EventLogger).CreateMailboxAuditWorkflow(dataCollectorFailed).Run();
        }
        catch (Exception exception)
        {
          Trace.TraceError("Nomba configuration was not updated. Reason: {0}", exception);
          exceptions.Add(exception);
        }
      }

      try
      {
        Trace.TraceInformation("Uploading State-In-Time snapshot");

        StateInTimeSnapshotUploadHelper.UploadSnapshot(this.CommonContainerConfiguration);
      }
      catch (Exception exception)
      {
        // A snapshot failure is logged as a warning here and is not added to the exceptions list,
        // so it is left out of the combined warning below.
        Trace.TraceError($"State-In-Time snapshot was not uploaded. {exception}");

        LogWarning("State-In-Time snapshot upload failed: " + exception.Message, null);
      }

      // Nothing is rethrown; all collected workflow exceptions are reported as one combined
      // warning.
      if (exceptions.Any())
      {
        LogWarning(new Ellavan.Common.Services.AggregateException("Components execution has errors", exceptions).ToString(), null);
      }
    }

    /// <summary>
    /// Handles components execution results
    /// </summary>
    /// <param name="results">Scopes execution results</param>
    protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
    {
      // The override only delegates to the protected, non-virtual handler.
      this.OnComponentExecutedInternal(results);
    }
  }
}
