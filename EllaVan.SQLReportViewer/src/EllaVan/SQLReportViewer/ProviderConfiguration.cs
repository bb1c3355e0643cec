namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Provide ability to control order of data providers collecting data 
    /// </summary>
    public class ProviderConfiguration
    {
        /// <summary>
        /// Defaults to 0. Nothing here checks the range or uniqueness, so two providers may share
        /// one order.
        /// </summary>
        int order = 0;
        string provider;

        /// <summary>
        /// Name of provider
        /// </summary>
        public string ProviderName
        {
            get { return provider; }
            set { provider = value; }
        }

        /// <summary>
        /// Order of provider
        /// </summary>
        public int ProviderOrder
        {
            get { return order; }
            set { order = value; }
        }
    }
}
