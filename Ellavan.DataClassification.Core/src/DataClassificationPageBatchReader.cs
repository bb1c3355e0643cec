/*
 * Holds the number of pages processed per batch. It starts from the configured value and shrinks
 * by a factor of ten on request until it cannot shrink further. Reset restores the configured
 * value.
 */
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationPageBatchReader : IDataClassificationPageBatchReader
    {
        private DataDiscoveryConfiguration _configuration;
        private int _pageBatch;

        public DataClassificationPageBatchReader(DataDiscoveryConfiguration configuration)
        {
            _configuration = configuration;
            Reset();
        }

        private DataDiscoveryConfiguration Configuration => _configuration;
        public int PageBatch { get { return _pageBatch; } set { _pageBatch = value;} }

        public void Reset()
        {
            PageBatch = Configuration.CoreConfiguration.MatchingSettings.DataClassificationPageBatch;
        }

        /// <summary>
        /// Integer division means 1000 becomes 100, then 10, then 1. At 1 the next tenth is 0, so
        /// the value stays 1.
        /// </summary>
        public void Recalculate()
        {
            var newPageBatch = Recalculate10Percents();
            if (newPageBatch > 0)
                PageBatch = newPageBatch;
        }

        private int Recalculate10Percents()
        {
            int result = PageBatch/10;
            return result;
        }

        /// <summary>
        /// True when a tenth rounds to zero, that is for PageBatch from -9 to 9, which is exactly
        /// when Recalculate would no longer change it.
        /// </summary>
        public bool HasMinimumPageBatch()
        {
            var result = Recalculate10Percents() == 0;
            return result;
        }
    }
}
