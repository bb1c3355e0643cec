/*
 * Holds request timing, retry and response size settings, filled from the item's request settings.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    public class RequestConfiguration
    {
        public int RequestTimeout { get; set; }
        public int RequestDelay { get; set; }
        public int RetryCount { get; set; }
        public int RetryInterval { get; set; }
        /// <summary>
        /// This value is already scaled: the converter divides the stored integer by 1000, so 1500
        /// becomes 1.5.
        /// </summary>
        public float RetryFactor { get; set; }
        public int AzureThrottlingErrorRetryMaxCount { get; set; }
        public int AzureNetworkErrorRetryMaxCount { get; set; }
        public int AzureNetworkErrorDelay { get; set; }
        public int MaxResponseLength { get; set; }
    }
}
