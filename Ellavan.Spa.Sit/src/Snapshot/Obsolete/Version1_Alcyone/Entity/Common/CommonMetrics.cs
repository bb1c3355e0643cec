namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common {

    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

    #region Obsolete.Alcyone_8_94.Entity.Common.CommonMetrics

    /// <summary>
    /// The common metrics.
    /// </summary>
    internal class CommonMetrics {

        #region Fields

        /// <summary>
        /// This record has one column, so its CSV line is just the count, for example "42".
        /// </summary>
        private readonly int siteCollectionsCount;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommonMetrics(int siteCollectionsCount) {
            // save parameters
            this.siteCollectionsCount = siteCollectionsCount;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of site collections.
        /// </summary>
        public int SiteCollectionsCount => this.siteCollectionsCount;

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts object to CSV.
        /// </summary>
        public static string ConvertToCsv(CommonMetrics entity) {
            // get items collection
            string[] items = new string[1];

            // set items
            items[0] = entity.SiteCollectionsCount.ToString();

            // return result
            return CsvHelper.Join(items);
        }

        /// <summary>
        /// Converts CSV to object.
        /// </summary>
        public static CommonMetrics ConvertFromCsv(string csv) {
            // split items
            string[] items = CsvHelper.Split(csv, 1);

            // return result
            return new CommonMetrics(int.Parse(items[0]));
        }

        #endregion

    }

    #endregion

}
