namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common {

    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

    #region Obsolete.Alcyone_8_94.Entity.Common.Anonymous

    /// <summary>
    /// The anonymous information.
    /// </summary>
    internal class Anonymous {

        #region Fields

        /// <summary>
        /// This object is immutable, and every column is stored as an integer.
        /// </summary>
        private readonly AnonymousPolicy policy;
        private readonly Zone zone;
        private readonly AnonymousAllowedState isAnonymousAllowed;
        private readonly int webAppId;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public Anonymous(AnonymousPolicy policy, Zone zone, AnonymousAllowedState isAnonymousAllowed, int webAppId) {
            // No values are checked here. A cast from any int produces an enum even when that
            // value is not defined.
            this.policy = policy;
            this.zone = zone;
            this.isAnonymousAllowed = isAnonymousAllowed;
            this.webAppId = webAppId;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the policy.
        /// </summary>
        public AnonymousPolicy Policy => this.policy;

        /// <summary>
        /// Gets the zone.
        /// </summary>
        public Zone Zone => this.zone;

        /// <summary>
        /// Gets the anonymous allowed state.
        /// </summary>
        public AnonymousAllowedState IsAnonymousAllowed => this.isAnonymousAllowed;

        /// <summary>
        /// Gets the web application id.
        /// </summary>
        public int WebAppId => this.webAppId;

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts object to CSV.
        /// </summary>
        public static string ConvertToCsv(Anonymous entity) {
            // get items collection
            string[] items = new string[4];

            // set items
            items[0] = ((int)entity.Policy).ToString();
            // The column order is policy, zone, allowed state, web app id, and it must match the
            // indexes in ConvertFromCsv.
            items[1] = ((int)entity.Zone).ToString();
            items[2] = ((int)entity.IsAnonymousAllowed).ToString();
            // The ids are written with the current culture's int formatting and read back with
            // int.Parse.
            items[3] = entity.WebAppId.ToString();

            // return result
            return CsvHelper.Join(items);
        }

        /// <summary>
        /// Converts CSV to object.
        /// </summary>
        public static Anonymous ConvertFromCsv(string csv) {
            // split items
            string[] items = CsvHelper.Split(csv, 4);

            // return result
            return new Anonymous((AnonymousPolicy)int.Parse(items[0]), (Zone)int.Parse(items[1]), (AnonymousAllowedState)int.Parse(items[2]), int.Parse(items[3]));
        }

        #endregion

    }

    #endregion

}
