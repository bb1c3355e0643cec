/*
 * Immutable pair of a site's storage usage and read-only flag, recorded once per site audit item
 * Id by AuditItemFactorySiteDataHolder.
 */
namespace Ellavan.Spa.Sit.CollectUsageStatistics.AuditItem
{
    internal class StatisticsSiteAuditItem
    {
        private readonly long _storageUsage;
        private readonly bool _isReadOnly;

        public StatisticsSiteAuditItem(long storageUsage, bool isReadOnly)
        {
            _storageUsage = storageUsage;
            _isReadOnly = isReadOnly;
        }

        public long StorageUsage { get { return _storageUsage; } }
        public bool IsReadOnly { get { return _isReadOnly; } }
    }
}
