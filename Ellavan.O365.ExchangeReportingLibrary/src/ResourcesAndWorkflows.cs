// Lost from the tree; written from their callers in this part. CommonResources is the class the
// resources "Ellavan.O365.ExchangeReportingLibrary.CommonResources" (CommonResources.resx) were
// generated for; MessageResources and ReportResources read the same resources under renamed
// getters. Texts are plain.
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
using Ellavan.O365.MailboxAudit;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    internal static class CommonResources
    {
        internal static string ProcessingPerRecipientLogs => MessageResources.GetFooterText();

        internal static string SummaryEmailTask => MessageResources.GetSubjectText();
    }

    /// <summary>Work item names shared by the report workflows.</summary>
    internal static class CommonForAll
    {
        internal const string DailyEmailTask = "Daily email";
    }

    /// <summary>Trace texts of the state-in-time and tuner workflows.</summary>
    internal static class Resources
    {
        internal const string StateInTimeWorkflowStartedMessage = "Exchange Online state-in-time workflow started.";
        internal const string StateInTimeSnapshotPreparingMessage = "Preparing the Exchange Online state-in-time snapshot.";
        internal const string StateInTimeSnapshotCreatedMessage = "The Exchange Online state-in-time snapshot has been created.";
        internal const string TunerNotRequired = "Mailbox audit tuning is not required for this scope item.";
    }

    /// <summary>The event log texts of a container run stopped by the license.</summary>
    internal static class CollectorsEventLogMessages
    {
        internal const string O365EC002_Exchange_Online_data_collection_is_not_performed_because_the_license_has_expired =
            "Exchange Online data collection is not performed because the license has expired.";
        internal const string O365EC005_Exchange_Online_data_collection_is_not_performed_because_the_free_license_has_expired =
            "Exchange Online data collection is not performed because the free license has expired.";
    }

    /// <summary>
    /// Written from its caller (ReportingContainerWorkflow.OnLicenseExpired): the actions taken for
    /// the audited system when its license has expired. Nothing in the tree tells of any action
    /// beyond the event record the caller writes: the workflow traces the expiry.
    /// </summary>
    internal sealed class LicenseExpirationActions
    {
        private readonly AuditSystemCommonSettings auditSystemSettings;

        public LicenseExpirationActions(AuditSystemCommonSettings auditSystemSettings, CommonSettings commonSettings)
        {
            this.auditSystemSettings = auditSystemSettings;
        }

        public IWorkflow PerformAllActions()
        {
            return new Workflow(new ActionWorkItem(() =>
                Trace.TraceWarning("The license of audit system {0} has expired.", auditSystemSettings.Id)), false);
        }
    }

    /// <summary>
    /// Written from its caller (ReportingWorkflowExecutor.RunRealtimeExcecutors): the collectors run
    /// after the data collection pass, one after another.
    /// </summary>
    internal sealed class PostProcessingWorkflow
    {
        private readonly ExchangeOnlineSettings settings;
        private readonly ILogger logger;
        private readonly System.Collections.Generic.List<SynchronizedExecutor> executors = new System.Collections.Generic.List<SynchronizedExecutor>();

        public PostProcessingWorkflow(ExchangeOnlineSettings settings, ILogger logger)
        {
            this.settings = settings;
            this.logger = logger;
        }

        /// <summary>Adds 111's real-time collector of the scope.</summary>
        public PostProcessingWorkflow WithRealtimeCollector()
        {
            executors.Add(new RealTimeWorkflowExecutor(settings, logger));
            return this;
        }

        public void Run()
        {
            foreach (var executor in executors)
                executor.Excecute();
        }
    }

    /// <summary>
    /// Written from its caller (ReportingWorkflowExecutor): notifies the owners of mailboxes that
    /// others opened, after every collector has run: the mailbox activity report workflow
    /// (CollectorWorkflowFactory.CreateMailboxWorkflow) in the state that is not the reporting
    /// agent's, under its own lock per scope.
    /// </summary>
    internal sealed class MailboxOwnerNotificationExecutor : SynchronizedWorkflowExecutor
    {
        private readonly NombaOnlineSettings nombaSettings;
        private readonly ILogger logger;

        public MailboxOwnerNotificationExecutor(NombaOnlineSettings nombaSettings, ILogger logger)
            : base(nombaSettings.ScopeSettings.Id, "MailboxOwnerNotification")
        {
            this.nombaSettings = nombaSettings;
            this.logger = logger;
        }

        protected override IWorkflow CreateWorkflow()
        {
            return new MailboxWorkflowBuilder(nombaSettings, logger).CreateNotificationWorkflow();
        }
    }
}

/// <summary>
/// Written from its caller (MailboxWorkflowExecutor): builds the mailbox activity workflows of a
/// scope through CollectorWorkflowFactory, with the Exchange Online settings of the same
/// container and scope item.
/// </summary>
internal sealed class MailboxWorkflowBuilder
{
    private readonly CollectorWorkflowFactory factory;

    public MailboxWorkflowBuilder(NombaOnlineSettings nombaSettings, ILogger logger)
    {
        var exchangeOnlineSettings = new ExchangeOnlineConfigurationProvider(
            nombaSettings.AuditSystemSettings.ContainerId, nombaSettings.ScopeSettings.Id).GetConfiguration();
        factory = new CollectorWorkflowFactory(exchangeOnlineSettings, nombaSettings, logger);
    }

    /// <summary>The reporting agent's mailbox changes workflow.</summary>
    public IWorkflow CreateChangesWorkflow()
    {
        return factory.CreateMailboxWorkflow(true);
    }

    /// <summary>The same workflow in the state that is not the reporting agent's.</summary>
    public IWorkflow CreateNotificationWorkflow()
    {
        return factory.CreateMailboxWorkflow(false);
    }
}
