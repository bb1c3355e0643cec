/*
 * Counts user mailboxes during enumeration and reports the total as license usage after a
 * successful pass.
 */
using System;
using Ellavan.ADA.ExchangeServer;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.O365.MailboxAudit.Resources;
using Ellavan.O365.MailboxAuditLog;

namespace Ellavan.O365.MailboxAudit
{
    internal class MailboxLicenseOperations : EnumeratorOperation<PSMailbox>
    {
        internal const string MailboxType = "UserMailbox";
        private readonly Guid mAuditedSystemId;
        private readonly Guid mScopeId;
        private int mUsersMailboxCounter;

        public MailboxLicenseOperations(Guid auditedSystemId, Guid scopeId)
        {
            mAuditedSystemId = auditedSystemId;
            mScopeId = scopeId;
        }

        public override void BeforeEnumerationAction()
        {
            // Resetting here makes each pass count from zero even when the instance is reused.
            mUsersMailboxCounter = 0;
        }

        public override void EnumerationAction(PSMailbox mailbox)
        {
            // Ordinal comparison is case-sensitive, so only a Type of exactly "UserMailbox" is
            // counted.
            if (string.Equals(mailbox.Type, MailboxType, StringComparison.Ordinal))
                mUsersMailboxCounter++;
        }

        public override void AfterEnumerationAction()
        {
            // Only called on success; on failure the manager calls ErrorEnumerationAction instead,
            // so no count is reported.
            new LicenseUsageManager(mAuditedSystemId, mScopeId)
                .SetUsedLicensesCountSafe(mUsersMailboxCounter, TechnicalResources.LicenseUsageCounterUserMailboxes);
        }
    }
}
