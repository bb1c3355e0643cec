namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common {

    using System;

    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

    #region Obsolete.Alcyone_8_94.Entity.Common.Farm

    /// <summary>
    /// The farm.
    /// </summary>
    internal class Farm {

        #region Fields

        /// <summary>
        /// This object is immutable. The Guid is written with ToString() in its default "D" format
        /// and read back with new Guid.
        /// </summary>
        private readonly Guid sharePointId;
        private readonly int farmAdminAccountId;
        private readonly bool guestSharingEnabled;
        private readonly bool guestSharingUIEnabled;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public Farm(Guid sharePointId, int farmAdminAccountId, bool guestSharingEnabled, bool guestSharingUIEnabled) {
            // No values are checked here. Malformed text fails in ConvertFromCsv before this
            // constructor is reached.
            this.sharePointId = sharePointId;
            this.farmAdminAccountId = farmAdminAccountId;
            this.guestSharingEnabled = guestSharingEnabled;
            this.guestSharingUIEnabled = guestSharingUIEnabled;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the SharePoint id.
        /// </summary>
        public Guid SharePointId => this.sharePointId;

        /// <summary>
        /// Gets farm admin account id.
        /// </summary>
        public int FarmAdminAccountId => this.farmAdminAccountId;

        /// <summary>
        /// Gets the is guest sharing enabled state.
        /// </summary>
        public bool GuestSharingEnabled => this.guestSharingEnabled;

        /// <summary>
        /// Gets the is guest sharing ui enabled state.
        /// </summary>
        public bool GuestSharingUIEnabled => this.guestSharingUIEnabled;

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts object to CSV.
        /// </summary>
        public static string ConvertToCsv(Farm entity) {
            // get items collection
            string[] items = new string[4];

            // set items
            items[0] = entity.SharePointId.ToString();
            // The column order is guid, admin account id, guest sharing, guest sharing UI, and
            // ConvertFromCsv must read the same order.
            items[1] = entity.FarmAdminAccountId.ToString();
            // bool.ToString writes "True" or "False", which bool.Parse accepts regardless of
            // letter case.
            items[2] = entity.GuestSharingEnabled.ToString();
            items[3] = entity.GuestSharingUIEnabled.ToString();

            // return result
            return CsvHelper.Join(items);
        }

        /// <summary>
        /// Converts CSV to object.
        /// </summary>
        public static Farm ConvertFromCsv(string csv) {
            // split items
            string[] items = CsvHelper.Split(csv, 4);

            // return result
            return new Farm(new Guid(items[0]), int.Parse(items[1]), bool.Parse(items[2]), bool.Parse(items[3]));
        }

        #endregion

    }

    #endregion

}
