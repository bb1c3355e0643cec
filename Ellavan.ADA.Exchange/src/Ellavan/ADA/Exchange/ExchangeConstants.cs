// Added: lost from the tree; written from their callers.
// ExchangeConstants.TenantArchiveName (WorkflowComponentFactory): the per-plan folder under the
// short-term archive where TenantScopeValidator keeps its map, named as 014's "DirSyncMatcher_{0}"
// (the plan id fills {0}); no other part uses this name.
// ProductDescriptor.ExchangeMailboxProductCode (ExchangeChangeHandlerFactory): the id the licence
// handler counts Exchange mailboxes under. The tree holds no value; this guid is made up here and
// matches no other id in the tree. It only keys the usage counts: the licence check itself is not
// touched and nothing here grants or bypasses a licence.
namespace Ellavan.ADA.Exchange
{
    internal static class ExchangeConstants
    {
        public const string TenantArchiveName = "Exchange_{0}";
    }

    internal static class ProductDescriptor
    {
        public const string ExchangeMailboxProductCode = "8C56050F-A3FA-4916-A396-8A7B2EF831EA";
    }
}
