namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter
{
    partial class WebConsumerAdapter
    {
        /// <summary>
        /// Lost from the file; written from its private helpers: when the site collection's webs
        /// are done, the fake principals and groups are written, then the metrics, and the site
        /// collection writer this adapter owns (see SiteCollectionConsumerAdapter) is closed, once.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            ConsumeFakeContextRaw();
            UpdateSiteCollectionMetrics();
            DisposeSiteCollectionWriter();
        }
    }
}
