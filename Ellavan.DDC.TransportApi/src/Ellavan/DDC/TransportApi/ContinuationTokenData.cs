namespace Ellavan.DDC.TransportApi
{
    using System.Xml.Serialization;

    /// <summary>
    /// Represents continuation token data used for paged queries.
    /// </summary>
    public class ContinuationTokenData
    {
        /// <summary>
        /// Gets or sets the paging reference identifier.
        /// This value identifies the current position in a paged dataset.
        /// </summary>
        [XmlElement("PagingReference")]
        public long PagingReference { get; set; }
        
        /// <summary>
        /// Gets or sets the timestamp of the last database index rebuild operation.
        /// </summary>
        [XmlElement("LastDatabaseIndexRebuild")]
        public string LastDatabaseIndexRebuild { get; set; }
    }
}
