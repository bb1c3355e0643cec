namespace Ellavan.O365.AzureAd.MsGraph
{
    /// <summary>
    /// The interface abstracts the collection methods
    /// </summary>
    public interface VelleNoGraphSnapshotCollector
    {
        /// <summary>
        /// Collect the access token, construct the query and perform the collection
        /// </summary>
        void Collect();

    }
}
