/*
 * Wraps another Azure AD change handler and reuses its name. Each batch is passed on wrapped in an
 * AuditDataBatch that uses CheckChange as its predicate, so the decision depends on the change's
 * DelayType flags and the real-time SummaryDataCollection setting.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal class DelayedAuditDataExclusionHandler : AuditDataHandler<AzureAdChange>
    {
        private readonly AuditDataHandler<AzureAdChange> _auditDataHandler;
        private readonly RealTimeCollectionSettings _collectionSettings;

        public DelayedAuditDataExclusionHandler(AuditDataHandler<AzureAdChange> auditDataHandler, RealTimeCollectionSettings collectionSettings)
        {
            _auditDataHandler = auditDataHandler;
            _collectionSettings = collectionSettings;
            Name = auditDataHandler.Name;
        }

        public override void Process(IBookmarkBasedBatch<AzureAdChange> batch)
        {
            _auditDataHandler.Process(new AuditDataBatch(batch, CheckChange));
        }

        /// <summary>
        /// The checks run in this order. A non-system change gives false. AuditCore without
        /// SystemSummary gives false. SystemSummary gives true, even when AuditCore is also set.
        /// Anything else gives the negation of SummaryDataCollection. For example, a system change
        /// with neither flag gives true when summary collection is off and false when it is on.
        /// </summary>
        private bool CheckChange(AzureAdChange auditChange)
        {
            if (!auditChange.Subject.IsSystem())
            {
                return false;
            }
            bool isSummaryEvent = auditChange.DelayType.HasFlag(DelayType.SystemSummary);
            if (auditChange.DelayType.HasFlag(DelayType.AuditCore) && !isSummaryEvent)
            {
                return false;
            }
            if (isSummaryEvent)
            {
                return true;
            }
            return !_collectionSettings.SummaryDataCollection;
        }
    }
}
