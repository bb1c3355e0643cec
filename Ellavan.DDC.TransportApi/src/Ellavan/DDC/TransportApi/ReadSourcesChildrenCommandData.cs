namespace Ellavan.DDC.TransportApi
{
    /// <summary>
    /// Represents data required for reading child sources.
    /// It defines what data to retrieve and with what paging settings.
    /// </summary>
    public class ReadSourcesChildrenCommandData
    {
        /// <summary>
        /// Gets or sets the ID of the page/container for which to retrieve child sources.
        /// </summary>
        public int PageId { get; set; }
        
        /// <summary>
        /// Gets or sets the number of child sources to retrieve in a single query.
        /// </summary>
        public int? PageCount { get; set; }
        
        /// <summary>
        /// Gets or sets the continuation token for paged queries.
        /// </summary>
        public ContinuationTokenData ContinuationToken { get; set; }
    }
}
