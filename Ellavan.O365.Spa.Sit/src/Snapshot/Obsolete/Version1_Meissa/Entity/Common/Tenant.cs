/*
 * Holds a tenant's URL, name, id, two claim visibility flags and two sharing settings, and
 * converts it to and from a seven-field CSV line whose field order is shared by ConvertToCsv and
 * ConvertFromCsv.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common
{
    class Tenant
    {
        public Tenant(string url, string name, string id, bool showAllUsersClaim, bool showEveryoneClaim, SharingCapabilities sharingCapabilities, SharingCapabilities odbSharingCapabilities)
        {
            Url = url;
            Name = name;
            Id = id;
            ShowAllUsersClaim = showAllUsersClaim;
            ShowEveryoneClaim = showEveryoneClaim;
            SharingCapabilities = sharingCapabilities;
            ODBSharingCapabilities = odbSharingCapabilities;
        }

        public string Url { get; }
        public string Name { get; }
        public string Id { get; }
        /// <summary>
        /// The two claim flags are the only settable properties; every other value is fixed at
        /// construction.
        /// </summary>
        public bool ShowAllUsersClaim { get; set; }
        public bool ShowEveryoneClaim { get; set; }
        public SharingCapabilities SharingCapabilities { get; }
        public SharingCapabilities ODBSharingCapabilities { get; }

        public static string ConvertToCsv(Tenant entry)
        {
            // Positions 0 to 6 follow the constructor order. Both sharing settings are written as
            // integers, and the booleans as True or False, which bool.Parse reads back.
            string[] parts = new string[]
            {
                entry.Url,
                entry.Name,
                entry.Id,
                entry.ShowAllUsersClaim.ToString(),
                entry.ShowEveryoneClaim.ToString(),
                ((int) entry.SharingCapabilities).ToString(),
                ((int) entry.ODBSharingCapabilities).ToString(),
            };

            return CsvHelper.Join(parts);
        }

        public static Tenant ConvertFromCsv(string content)
        {
            // Expects seven parts. A non-numeric field at index 5 or 6 makes int.Parse throw,
            // while any integer is accepted as a SharingCapabilities value.
            string[] parts = CsvHelper.Split(content, numberOfParts: 7);

            return new Tenant(url: parts[0], name: parts[1], id: parts[2], showAllUsersClaim: bool.Parse(parts[3]),
                showEveryoneClaim: bool.Parse(parts[4]), sharingCapabilities: (SharingCapabilities) int.Parse(parts[5]),
                odbSharingCapabilities: (SharingCapabilities) int.Parse(parts[6]));
        }
    }
}
