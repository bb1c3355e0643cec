/*
 * Container-level initial run for Exchange, built the same way as the summary workflow. Its sync
 * policy is an initial one, but it is keyed on the summary workflow's InstanceId. Each scope item
 * gets the initial component from ExWorkflowComponentsFactory. The non-owner mailbox access
 * process is started only when the audit setting is on and initial collection is still needed.
 * After execution the workflow only waits for that process; it builds no summary.
 */
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Exchange.Workflow
{
    public class ExchangeInitialContainerWorkflow : AdContainerSynchronizedWorkflow
    {
        #region Fields

        private readonly TimeSpan timeout;
        private ExchangeAuditSystemSettings exchangeAuditSystemSettings;

        private ContainerWorkflowRunner nombaRunner;
        private bool? initial;

        #endregion

        public ExchangeInitialContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout)
            : base(containerId, new Guid(subsystem), subsystem, RepositoryHelper.ConstructStatusDirectoryPath(containerId, new Guid(subsystem)), waitTimeout,
            new InitialExecutionSyncPolicy(ExchSummaryContainerWorkflow.InstanceId, containerId))
        {
            this.timeout = waitTimeout;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            return ExWorkflowComponentsFactory.GetInitialWorkflowComponent(
                scopeItem, CommonContainerConfiguration, timeout);
        }

        /// <summary>
        /// Empty override, so this workflow writes no stop record of its own.
        /// </summary>
        protected override void LogStop()
        {
        }


        public ExchangeAuditSystemSettings ExchangeAuditSystemSettings
        {
            get
            {
                if (this.exchangeAuditSystemSettings == null)
                {
                    this.exchangeAuditSystemSettings = new ExchangeAuditSystemSettings();
                    NombaSettingsApplier helper = new NombaSettingsApplier(CommonContainerConfiguration.Id);
                    helper.LoadNombaSettings(this.exchangeAuditSystemSettings);
                }
                return this.exchangeAuditSystemSettings;
            }
        }

        protected override void OnComponentsCreating()
        {
            WorkflowComponent nombaComponent = null;
            try
            {
                // Because of the short-circuit, NeedInitial is only evaluated, and then cached,
                // when the audit setting is on. Errors are traced and swallowed so base creation
                // still proceeds.
                if (this.ExchangeAuditSystemSettings.NonOwnerMailboxAccessAuditEnabled && this.NeedInitial)
                {
                    var cnWorkflowRunner = new ContainerWorkflowRunner(this.CommonContainerConfiguration.Id,
                        this.CommonContainerConfiguration.AuditSystemSettings.Id);
                    this.nombaRunner = cnWorkflowRunner;
                    nombaComponent = NombaWorkflowComponentFactory.CreateContainerWorkflowComponent(
                    this.CommonContainerConfiguration, timeout);
                    this.nombaRunner.BeginInvoke(nombaComponent);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(ExchSummaryContainerWorkflow)} of container {CommonContainerConfiguration.AuditSystemSettings.ContainerName}. ExchInitialOperationCompletedState Exception message '{ex}'");
                Trace.TraceError(ex.ToString());
            }
            base.OnComponentsCreating();
        }

        protected override void OnComponentsExecuted(System.Collections.Generic.IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            try
            {
                // This is the same condition as at start, built from the same cached values, so
                // the workflow waits only when a runner may have been started. The field is
                // cleared afterwards.
                if (this.ExchangeAuditSystemSettings.NonOwnerMailboxAccessAuditEnabled && this.NeedInitial)
                {
                    this.nombaRunner?.EndInvoke();
                    this.nombaRunner = null;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(ExchSummaryContainerWorkflow)} of container {CommonContainerConfiguration.AuditSystemSettings.ContainerName}. Exception message '{ex}'");
                this.LogWarning($"Non-Owner Mailbox Analysis failed. Exception message '{ex}'", null);
            }
        }

        /// <summary>
        /// The answer comes from ContainerInitialReportHelper using the Exchange completion
        /// manager, which checks the archive. It is cached after the first read.
        /// </summary>
        public bool NeedInitial
        {
            get
            {
                if (!this.initial.HasValue)
                {
                    var completionserialize = new ExchInitialCompletionManager(this.CommonContainerConfiguration.CommonSettings);
                    this.initial = ContainerInitialReportHelper.IsNeedInitial(completionserialize, this.CommonContainerConfiguration);
                    Trace.TraceInformation($"{nameof(ExchSummaryContainerWorkflow)} Need initial is {this.initial}");
                }
                return this.initial.Value;
            }
        }
    }
}
