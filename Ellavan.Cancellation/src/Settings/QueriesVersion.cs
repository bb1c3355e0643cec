// Lost class of Ellavan.Cancellation, written from Program: the name prefixes of the unified audit
// queries in the configuration's "Queries" node (CollectionConfiguration.GetUnifiedQueries), one set
// for servers before 12.2 and one for 12.2 and later. Neither prefix starts the other.
namespace Ellavan.Cancellation.Settings
{
    internal static class QueriesVersion
    {
        internal const string UnifiedAuditQuery = "UnifiedPre12_2_";

        internal const string UnifiedAuditQuery_12_2 = "Unified12_2_";
    }
}
