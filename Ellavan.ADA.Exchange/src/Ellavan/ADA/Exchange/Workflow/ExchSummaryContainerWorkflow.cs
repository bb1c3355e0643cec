/*
 * Container-level summary run for Exchange. The constructor parses the subsystem string as a GUID,
 * derives a status directory and installs a summary sync policy keyed on InstanceId. Before the
 * per-scope components are created, the non-owner mailbox access process is started through a
 * runner when the audit setting enables it. Each scope item gets its component from
 * ExWorkflowComponentsFactory. After execution, a summary is built unless initial collection is
 * still pending, and then the runner is waited on. NeedInitial and ExchangeAuditSystemSettings are
 * each computed once and cached for the object's lifetime.
 */
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.Common.Reporting.MailNotification.Common;

namespace Ellavan.ADA.Exchange.Workflow
{
    public class ExchSummaryContainerWorkflow : AdContainerSynchronizedWorkflow
    {
        #region Consts

        /// <summary>
        /// ExchangeInitialContainerWorkflow passes this same id, with the container id, to its own
        /// sync policy.
        /// </summary>
        public const string InstanceId = "ExchSummaryContainerWorkflow_08E8A83E-A479-4ACD-AC9B-D030AFB699AB";
        #endregion

        #region Fields

        private readonly TimeSpan timeout;
        /// <summary>
        /// Null until NeedInitial is first read. From then on it holds the cached answer.
        /// </summary>
        private bool? initial;
        private ExchangeAuditSystemSettings exchangeAuditSystemSettings;

        /// <summary>
        /// Assigned in OnComponentsCreating only when the audit setting is on, and cleared after
        /// EndInvoke in OnComponentsExecuted.
        /// </summary>
        private ContainerWorkflowRunner nombaRunner;

        #endregion

        /// <summary>
        /// The subsystem must be a GUID string. It is parsed twice here, and a bad value throws
        /// before the base constructor runs.
        /// </summary>
        public ExchSummaryContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout)
            : base(containerId, new Guid(subsystem),
                subsystem, RepositoryHelper.ConstructStatusDirectoryPath(containerId, new Guid(subsystem)),
                waitTimeout, new SummaryExecutionSyncPolicy(InstanceId, containerId))
        {
            this.timeout = waitTimeout;
        }

        /// <summary>
        /// A license summary is first processed with a Success collection state, at the archive's
        /// STA path, and then a failed service record carrying the license-expired message is
        /// logged.
        /// </summary>
        protected override void OnLicenseExpired()
        {
            ChangeProviderType type = ChangeProviderType.Exchange;
            string staPath = RepositoryHelper.ConstructStaPath(this.CommonContainerConfiguration.CommonSettings.AuditArchive);
            new ExchangeSummaryHandlerCreator().CreateLicenseSummaryHandler(CommonContainerConfiguration.AuditSystemSettings, CollectionState.Success, staPath)
                .Process(null);

            this.EventLogger.LogRecord(new ServiceRecord(this.GetLicenseExpiredMessage(), null, Status.Fail, type.ToString()));
        }

        public bool NeedInitial
        {
            get
            {
                // The completion check runs at most once per workflow object. Later reads return
                // the cached result and trace nothing.
                if (!this.initial.HasValue)
                {
                    var completionserialize = new ExchInitialCompletionManager(this.CommonContainerConfiguration.CommonSettings);
                    this.initial = ContainerInitialReportHelper.IsNeedInitial(completionserialize, this.CommonContainerConfiguration);
                    Trace.TraceInformation($"{nameof(ExchSummaryContainerWorkflow)} Need initial is {this.initial}");
                }
                return this.initial.Value;
            }
        }

        public ExchangeAuditSystemSettings ExchangeAuditSystemSettings
        {
            get
            {
                // A fresh settings object is filled from the container's stored non-owner
                // settings, then cached. Both OnComponentsCreating and OnComponentsExecuted read
                // this one instance, so they see the same flag.
                if (this.exchangeAuditSystemSettings == null)
                {
                    this.exchangeAuditSystemSettings = new ExchangeAuditSystemSettings();
                    NombaSettingsApplier helper = new NombaSettingsApplier(CommonContainerConfiguration.Id);
                    helper.LoadNombaSettings(this.exchangeAuditSystemSettings);
                }
                return this.exchangeAuditSystemSettings;
            }
        }

        /// <summary>
        /// Any exception while starting the non-owner run is traced and swallowed, so
        /// base.OnComponentsCreating always runs afterwards. BeginInvoke is called here, but
        /// EndInvoke is only called later, in OnComponentsExecuted.
        /// </summary>
        protected override void OnComponentsCreating()
        {
            WorkflowComponent nombaComponent = null;
            try
            {
                if (this.ExchangeAuditSystemSettings.NonOwnerMailboxAccessAuditEnabled)
                {
                    ContainerWorkflowRunner cnWorkflowRunner = new ContainerWorkflowRunner(this.CommonContainerConfiguration.Id,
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

        /// <summary>
        /// Called by the base once per scope item to get that item's summary component.
        /// </summary>
        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            return ExWorkflowComponentsFactory.GetSummaryWorkflowComponent(
                scopeItem, CommonContainerConfiguration, timeout);
        }

        /// <summary>
        /// There are two independent try blocks. A failure while building the summary is logged as
        /// a warning, but the non-owner runner is still waited on afterwards.
        /// </summary>
        protected override void OnComponentsExecuted(System.Collections.Generic.IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            try
            {
                const string skippingMessage = "Exchange summary report helper skipping";
                Trace.TraceInformation(skippingMessage);
                // While initial collection is pending, no summary is built; the wait below still
                // runs because it is outside this try block.
                if (NeedInitial)
                {
                    const string skippingSummaryMessage = "Exchange summary report helper finished";
                    Trace.TraceInformation(skippingSummaryMessage);
                }
                else
                {
                    // The summary workflow is built from the per-scope execution results and this
                    // workflow's event logger, then run straight away.
                    ExchangeWorkflowBuilder summaryHelper = new ExchangeWorkflowBuilder(CommonContainerConfiguration.AuditSystemSettings, CommonContainerConfiguration.CommonSettings);
                    summaryHelper.BuildWorkflow(results, EventLogger).Run();

                    const string gotSummaryEventMessage = "Exchange summary report generated event entry written";
                    Trace.TraceInformation(gotSummaryEventMessage);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(ExchSummaryContainerWorkflow)} of container {CommonContainerConfiguration.AuditSystemSettings.ContainerName}. Exception message '{ex}'");
                // The full exception goes to the trace, while the warning carries only its
                // message.
                this.LogWarning("Exchange summary report generation: " + ex.Message, null);
            }

            try
            {
                // The cached settings give the same flag as at start. The null-conditional call
                // covers the case where starting failed before the runner was assigned. Clearing
                // the field means a later run starts a new runner.
                if (this.ExchangeAuditSystemSettings.NonOwnerMailboxAccessAuditEnabled)
                {
                    this.nombaRunner?.EndInvoke();
                    this.nombaRunner = null;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(ExchSummaryContainerWorkflow)} of container {CommonContainerConfiguration.AuditSystemSettings.ContainerName}. Exception message '{ex}'");
                this.LogWarning("Non-owner Mailbox Access records aggregation and recognition: " + ex.Message, null);
            }
        }
    }
}
