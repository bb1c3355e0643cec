using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using System;

// Its callers (the Maia reader and converter) reach it with the other Maia entities, in Entity.Common.
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
    /// <summary>
    /// Represents SharePoint farm.
    /// </summary>
    internal class Farm
    {
        private readonly Guid _sharePointId;
        private readonly int _farmAdminAccountId;
        /// <summary>
        /// The two guest sharing flags are stored independently; nothing here ties
        /// GuestSharingUIEnabled to GuestSharingEnabled.
        /// </summary>
        private readonly bool _guestSharingEnabled;
        private readonly bool _guestSharingUIEnabled;

        /// <summary>
        /// Initializes instance of <see cref="Farm"/>.
        /// </summary>
        /// <param name="sharePointId">Farm SharePoint identifier.</param>
        public Farm(Guid sharePointId, int farmAdminAccountId, bool guestSharingEnabled, bool guestSharingUIEnabled)
        {
            _sharePointId = sharePointId;
            _farmAdminAccountId = farmAdminAccountId;
            _guestSharingEnabled = guestSharingEnabled;
            _guestSharingUIEnabled = guestSharingUIEnabled;
        }

        /// <summary>
        /// Gets the Farm SharePoint Identifier.
        /// </summary>
        public Guid SharePointId
        {
            get
            {
                return _sharePointId;
            }
        }

        /// <summary>
        /// Gets Farm administrators account identifier.
        /// </summary>
        public int FarmAdminAccountId
        {
            get
            {
                return _farmAdminAccountId;
            }
        }

        /// <summary>
        /// Defines whether guest links are enabled or not.
        /// </summary>
        public bool GuestSharingEnabled
        {
            get
            {
                return _guestSharingEnabled;
            }
        }

        /// <summary>
        /// Defines whether guest links can create or not.
        /// </summary>
        public bool GuestSharingUIEnabled
        {
            get
            {
                return _guestSharingUIEnabled;
            }
        }

        /// <summary>
        /// Converts <see cref="Farm"/> to CSV.
        /// </summary>
        /// <param name="farm">Farm instance.</param>
        /// <returns>CSV string.</returns>
        public static string ConvertToCsv(Farm farm)
        {
            // The Guid is written in its default hyphenated form and the flags as "True" or
            // "False", and both of these forms are what ConvertFromCsv parses back.
            return CsvHelper.Join(new[]
            {
                farm.SharePointId.ToString(),
                farm.FarmAdminAccountId.ToString(),
                farm.GuestSharingEnabled.ToString(),
                farm.GuestSharingUIEnabled.ToString()
            });
        }

        /// <summary>
        /// Converts CSV string to <see cref="Farm"/>.
        /// </summary>
        /// <param name="csv">CSV string.</param>
        /// <returns><see cref="Farm"/>.</returns>
        public static Farm ConvertFromCsv(string csv)
        {
            // Four fields are expected. new Guid throws on a malformed id and bool.Parse accepts
            // only "True" or "False" in any letter case, so any other flag text throws
            // FormatException.
            string[] records = CsvHelper.Split(csv, 4);

            return new Farm(
                new Guid(records[0]),
                int.Parse(records[1]),
                bool.Parse(records[2]),
                bool.Parse(records[3]));
        }
    }
}
