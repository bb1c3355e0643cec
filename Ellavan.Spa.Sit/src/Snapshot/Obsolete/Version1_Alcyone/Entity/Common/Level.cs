namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common {

    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

    #region Obsolete.Alcyone_8_94.Entity.Common.Level

    /// <summary>
    /// The level information.
    /// </summary>
    internal class Level {

        #region Fields

        /// <summary>
        /// This object is immutable. GrantMask is an enum that is round-tripped as a ulong, so all
        /// 64 bits are kept.
        /// </summary>
        private readonly int id;
        private readonly string name;
        private readonly Permission grantMask;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public Level(int id, string name, Permission grantMask) {
            // No values are checked here, so the name may be null or contain commas.
            this.id = id;
            this.name = name;
            this.grantMask = grantMask;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the id.
        /// </summary>
        public int Id => this.id;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        public Permission GrantMask => this.grantMask;

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts object to CSV.
        /// </summary>
        public static string ConvertToCsv(Level entity) {
            // get items collection
            string[] items = new string[3];

            // set items
            items[0] = entity.Id.ToString();
            // Escaping the name for CSV is left to CsvHelper.Join.
            items[1] = entity.Name;
            // The mask is cast to ulong so that high bits are written as an unsigned number. For
            // example, a mask with only bit 63 set is written as "9223372036854775808".
            items[2] = ((ulong)entity.GrantMask).ToString();

            // return result
            return CsvHelper.Join(items);
        }

        /// <summary>
        /// Converts CSV to object.
        /// </summary>
        public static Level ConvertFromCsv(string csv) {
            // split items
            string[] items = CsvHelper.Split(csv, 3);

            // return result
            return new Level(int.Parse(items[0]), items[1], (Permission)ulong.Parse(items[2]));
        }

        #endregion
    }
    #endregion

}
