namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common {

    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

    #region Obsolete.Alcyone_8_94.Entity.Common.AlternateUrl

    /// <summary>
    /// The alternate url information.
    /// </summary>
    internal class AlternateUrl {

        #region Fields

        /// <summary>
        /// This object is immutable. Each field is written once in the constructor and exposed
        /// through a read-only property.
        /// </summary>
        private readonly int id;
        private readonly string url;
        private readonly Zone zone;
        private readonly int webAppId;
        private readonly AlternateUrlType type;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public AlternateUrl(int id, string url, Zone zone, int webAppId, AlternateUrlType type) {
            // No values are checked here. Validation happens only through the parsing in
            // ConvertFromCsv.
            this.id = id;
            this.url = url;
            this.zone = zone;
            this.webAppId = webAppId;
            this.type = type;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the id.
        /// </summary>
        public int Id => this.id;

        /// <summary>
        /// Gets the url.
        /// </summary>
        public string Url => this.url;

        /// <summary>
        /// Gets the zone id.
        /// </summary>
        public Zone Zone => this.zone;

        /// <summary>
        /// Gets the web application id.
        /// </summary>
        public int WebAppId => this.webAppId;

        /// <summary>
        /// Gets the alternate url type.
        /// </summary>
        public AlternateUrlType Type => this.type;

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts object to CSV.
        /// </summary>
        public static string ConvertToCsv(AlternateUrl entity) {
            // get items collection
            string[] items = new string[5];

            // set items
            items[0] = entity.Id.ToString();
            // The url is written as-is. Any escaping of commas or quotes is left to
            // CsvHelper.Join.
            items[1] = entity.Url;
            // Enums are stored by their numeric value, so renumbering Zone or AlternateUrlType
            // changes how existing snapshots read back.
            items[2] = ((int)entity.Zone).ToString();
            items[3] = entity.WebAppId.ToString();
            // The column order is 0 id, 1 url, 2 zone, 3 web app id, 4 type, and ConvertFromCsv
            // must read the same order.
            items[4] = ((int)entity.Type).ToString();

            // return result
            return CsvHelper.Join(items);
        }

        /// <summary>
        /// Converts CSV to object.
        /// </summary>
        public static AlternateUrl ConvertFromCsv(string csv) {
            // split items
            string[] items = CsvHelper.Split(csv, 5);

            // return result
            return new AlternateUrl(int.Parse(items[0]), items[1], (Zone)int.Parse(items[2]), int.Parse(items[3]), (AlternateUrlType)int.Parse(items[4]));
        }

        #endregion

    }

    #endregion

}
