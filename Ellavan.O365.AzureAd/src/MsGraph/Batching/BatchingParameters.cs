/*
 * Holds the number of batches, the requests per batch, a minimal interval and an error policy used
 * for Graph batching. CheckBatchingParametersByInterval in MsGraphBatchHelper reads the size, the
 * count and the interval together.
 */
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.MsGraph.Batching
{
    public class BatchingParameters
    {
        private int _batchesNumber;
        private int _batchSize;
        private int _minimalInterval;
        private IBatcherErrorPolicy _batcherPolicy;

        /// <summary>
        /// Chains to the three-argument constructor, which sets the interval to 0, and then
        /// overrides it with the given value.
        /// </summary>
        public BatchingParameters(
            int batchesNumber,
            int batchSize,
            int interval,
            IBatcherErrorPolicy batchingPolicy = null) : this(batchesNumber, batchSize, batchingPolicy)
        {
            MinimalInterval = interval;
        }

        public BatchingParameters(
            int batchesNumber,
            int batchSize,
            IBatcherErrorPolicy batchingPolicy = null)
        {
            BatchesNumber = batchesNumber;
            BatchSize = batchSize;
            MinimalInterval = 0;
            // A null policy is replaced by DefaultBatcherPolicy, so after construction the policy
            // is set unless the setter later assigns null.
            BatchingPolicy = batchingPolicy ?? new DefaultBatcherPolicy();
        }

        public int BatchesNumber
        {
            get => _batchesNumber;
            set => _batchesNumber = value;
        }

        public int BatchSize
        {
            get => _batchSize;
            set => _batchSize = value;
        }

        public int MinimalInterval
        {
            get => _minimalInterval;
            set => _minimalInterval = value;
        }

        public IBatcherErrorPolicy BatchingPolicy
        {
            get => _batcherPolicy;
            set => _batcherPolicy = value;
        }
    }
}
