namespace Ellavan.DDC.TransportApi
{
    /// <summary>
    /// Represents data required for reading container statistics.
    /// </summary>
    public class ReadContainerStatsCommandData
    {
        /// <summary>
        /// Gets or sets the ID of the page/container for which to read statistics.
        /// </summary>
        public int PageId { get; set; }
    }
}
