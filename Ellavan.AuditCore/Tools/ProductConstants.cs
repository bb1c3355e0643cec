// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers
// (the Oracle collector, 136).
namespace Ellavan.AuditCore.Tools.General
{
    public static class ProductConstants
    {
        /// <summary>AUDIT_SOURCE of rows read from the standard (pre-unified) audit trail; the Oracle
        /// collector's audit query names that source 'legacy'.</summary>
        public const string StandardAuditTrail = "legacy";
    }
}
