// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers.
// Constants is a namespace here, not a class: a class Ellavan.AuditCore.Constants would make
// "Constants.X" ambiguous in the many files that import Ellavan.AuditCore beside their own Constants.
namespace Ellavan.AuditCore.Constants
{
    /// <summary>
    /// Names of the usage statistics frames that Ellavan.Common.UsageStatistics sends to the
    /// "AuditJournalService" (the frame node's "name" attribute).
    /// </summary>
    public static class EventConstants
    {
        public const string attr_counterNameDataCollectionTime = "DataCollectionTime";
        public const string attr_counterNameOperationalCounters = "OperationalCounters";
    }
}
