/*
 * Runs the mailbox audit tuner for each scope item of a container, but skips scope items that
 * already collect both the unified and the admin audit logs with Classic credentials. For every
 * scope item it first calls ProvideAndSave, which can create or update the stored collector
 * settings even when no component follows. Every other scope item gets the component that the base
 * workflow creates.
 */
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.MailboxAudit;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;
using Ellavan.O365.CloudServices.DataCollectionSettings;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    public class MailboxAuditTunerContainerWorkflow : MailboxAuditContainerWorkflow
    {
        /// <summary>Lost from the tree: the base class's constructor, with the tuner's subsystem name.</summary>
        public MailboxAuditTunerContainerWorkflow(System.Guid containerId, System.TimeSpan waitTimeout)
            : base(containerId, "Mailbox audit tuner", waitTimeout)
        {
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            ExchangeOnlineCollectorSettings settings = ExchangeOnlineCollectorsSettingsProvider.ProvideAndSave(scopeItem, CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath);
            // Because ProvideAndSave never returns the combined type for Modern credentials, only
            // Classic scopes can match this condition.
            if (settings.AuditLogDataCollectionType == AuditLogDataCollectionType.UnifiedAuditLogAndAdminAuditLog &&
                scopeItem.CredentialsType == CredentialsType.Classic)
            {
                Trace.TraceInformation(Resources.TunerNotRequired);
                // A null component means this scope item gets no tuner run.
                return null;
            }

            return base.CreateWorkflowComponent(scopeItem);
        }
    }
}
