namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// The source of collected events.
    /// </summary>
    public enum EventSource
    {
        /// <summary>
        /// Collect events from Management Activity API.
        /// </summary>
        UnifiedLog,

        /// <summary>
        /// Collect events from MSGraph API
        /// </summary>
        MsGraph
    }
}
