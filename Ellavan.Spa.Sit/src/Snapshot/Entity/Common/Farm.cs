/*
 * Holds farm-wide settings: the SharePoint id, the admin account id and two guest sharing flags.
 * It converts them to and from a four-field CSV line.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

    internal class Farm
    {
        private readonly System.Guid _sharePointId;

        private readonly int _farmAdminAccountId;

        private readonly bool _guestSharingEnabled;

        private readonly bool _guestSharingUIEnabled;

        public Farm(System.Guid sharePointId, int farmAdminAccountId, bool guestSharingEnabled, bool guestSharingUIEnabled)
        {
            _sharePointId = sharePointId;
            _farmAdminAccountId = farmAdminAccountId;
            _guestSharingEnabled = guestSharingEnabled;
            _guestSharingUIEnabled = guestSharingUIEnabled;
        }

        public System.Guid SharePointId => _sharePointId;

        public int FarmAdminAccountId => _farmAdminAccountId;

        public bool GuestSharingEnabled => _guestSharingEnabled;

        public bool GuestSharingUIEnabled => _guestSharingUIEnabled;

        #region Serializers
        public static string ConvertToCsv(Farm value)
        {
            // The Guid is written in its default hyphenated format and the flags as True or False.
            // These are forms that new Guid(string) and bool.Parse accept on the way back.
            string[] values = new[] { value.SharePointId.ToString(), value.FarmAdminAccountId.ToString(), value.GuestSharingEnabled.ToString(), value.GuestSharingUIEnabled.ToString() };
            return CsvHelper.Join(values);
        }

        public static Farm ConvertFromCsv(string line)
        {
            string[] values = CsvHelper.Split(line, 4);
            // Values are read by position in the order they were written. Malformed Guid or flag
            // text throws rather than falling back to a default.
            return new Farm(new System.Guid(values[0]), int.Parse(values[1]), bool.Parse(values[2]), bool.Parse(values[3]));
        }
        #endregion
    }
}
