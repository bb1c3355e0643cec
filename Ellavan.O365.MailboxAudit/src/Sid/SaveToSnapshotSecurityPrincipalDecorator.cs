/*
 * Decorator that passes successful lookups to the snapshot after the wrapped provider resolves
 * them.
 */
namespace Ellavan.O365.MailboxAudit.Sid
{
    using Ellavan.ADA.ExchangeServer;
    using Ellavan.O365.MailboxPermissions.Snapshot;

    internal class SaveToSnapshotSecurityPrincipalDecorator : SecurityPrincipalDecorator
    {
        private readonly ISecurityPrincipalSnapshot snapshot;

        public SaveToSnapshotSecurityPrincipalDecorator(
            ISecurityPrincipalProvider securityPrincipalProvider,
            ISecurityPrincipalSnapshot snapshot) : base(securityPrincipalProvider)
        {
            this.snapshot = snapshot;
        }

        public override bool TryGetPrincipal(string identity, out PSSecurityPrincipal principal)
        {
            var isSuccess = base.TryGetPrincipal(identity, out principal);

            if (isSuccess)
            {
                // The return value of TryAppend is ignored, so the lookup succeeds whether or not
                // the append does.
                this.snapshot.TryAppend(principal);
            }

            return isSuccess;
        }
    }
}
