/*
 * Wraps another Azure AD change handler and reuses that handler's name. Each incoming batch is
 * wrapped in an AuditDataBatch with IsSystemAndNonAuditCoreEvent as its predicate, then handed to
 * the inner handler.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal class DelayedAuditDataAuditCoreHandler : AuditDataHandler<AzureAdChange>
    {
        private readonly AuditDataHandler<AzureAdChange> _eventLogHandler;

        public DelayedAuditDataAuditCoreHandler(AuditDataHandler<AzureAdChange> eventLogHandler)
        {
            _eventLogHandler = eventLogHandler;
            Name = eventLogHandler.Name;
        }

        public override void Process(IBookmarkBasedBatch<AzureAdChange> batch)
        {
            _eventLogHandler.Process(new AuditDataBatch(batch, IsSystemAndNonAuditCoreEvent));
        }

        /// <summary>
        /// Returns true only for a system subject whose DelayType lacks the AuditCore flag. For
        /// example, a system change with AuditCore set gives false, and any non-system change gives
        /// false.
        /// </summary>
        private static bool IsSystemAndNonAuditCoreEvent(AzureAdChange auditChange)
        {
            if (auditChange.Subject.IsSystem())
            {
                return !auditChange.DelayType.HasFlag(DelayType.AuditCore);
            }
            return false;
        }
    }
}
