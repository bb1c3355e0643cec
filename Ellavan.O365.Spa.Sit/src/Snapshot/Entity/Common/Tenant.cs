/*
 * Holds one tenant's settings and turns them into a single CSV line and back. ConvertToCsv writes
 * nine fields in a fixed order. Header gives the matching column names, and ConvertFromCsv reads
 * the same nine positions back, so all three lists must stay in step. Flags are written as bool
 * text and the three enum settings as their integer values.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using static Ellavan.Spa.Common.CsvHelper;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{

    internal class Tenant
    {
        private readonly string url;

        private readonly string name;

        private readonly string id;

        /// <summary>
        /// Unlike the other fields, this one and showEveryoneClaim are not readonly, so their
        /// setters can change them after construction.
        /// </summary>
        private bool showAllUsersClaim;

        private bool showEveryoneClaim;

        private readonly bool allowGuestsToAccessO365GroupContent;

        private readonly SharingCapabilities sharingCapabilities;

        private readonly SharingCapabilities odbSharingCapabilities;

        private readonly SharingDomainRestrictionMode sharingDomainRestrictionMode;

        /// <summary>
        /// Stores every argument as given, with no checks, so null or empty strings are kept.
        /// </summary>
        public Tenant(string url, string name, string id, bool showAllUsersClaim, bool showEveryoneClaim, bool allowGuestsToAccessO365GroupContent, SharingCapabilities sharingCapabilities, SharingCapabilities odbSharingCapabilities, SharingDomainRestrictionMode sharingDomainRestrictionMode)
        {
            this.url = url;
            this.name = name;
            this.id = id;
            this.showAllUsersClaim = showAllUsersClaim;
            this.showEveryoneClaim = showEveryoneClaim;
            this.allowGuestsToAccessO365GroupContent = allowGuestsToAccessO365GroupContent;
            this.sharingCapabilities = sharingCapabilities;
            this.odbSharingCapabilities = odbSharingCapabilities;
            this.sharingDomainRestrictionMode = sharingDomainRestrictionMode;
        }

        public string Url => url;

        public string Name => name;

        public string Id => id;

        public bool ShowAllUsersClaim
        {
            get => showAllUsersClaim;
            set => showAllUsersClaim = value;
        }

        public bool ShowEveryoneClaim
        {
            get => showEveryoneClaim;
            set => showEveryoneClaim = value;
        }

        public bool AllowGuestsToAccessO365GroupContent => allowGuestsToAccessO365GroupContent;

        public SharingCapabilities SharingCapabilities => sharingCapabilities;

        public SharingCapabilities ODBSharingCapabilities => odbSharingCapabilities;

        public SharingDomainRestrictionMode SharingDomainRestrictionMode => sharingDomainRestrictionMode;

        private static readonly string csvHeader;

        /// <summary>
        /// Runs once for the type. Because nameof ties each column name to its property, renaming a
        /// property renames its column in new output but not in files already written.
        /// </summary>
        static Tenant()
        {
            csvHeader = Ellavan.Spa.Common.CsvHelper.Join(new[]
            {
                nameof(Url),
                nameof(Name),
                nameof(Id),
                nameof(ShowAllUsersClaim),
                nameof(ShowEveryoneClaim),
                nameof(AllowGuestsToAccessO365GroupContent),
                nameof(SharingCapabilities),
                nameof(ODBSharingCapabilities),
                nameof(SharingDomainRestrictionMode),
            });
        }

        /// <summary>
        /// The field order here is the column order of Header and the index order used in
        /// ConvertFromCsv. The enum settings are cast to int so that their numbers are stored; for
        /// example, a SharingCapabilities value of 2 is written as "2".
        /// </summary>
        public static string ConvertToCsv(Tenant instance)
        {
            string[] args = new string[] {
                instance.Url,
                instance.Name,
                instance.Id,
                instance.ShowAllUsersClaim.ToString(),
                instance.ShowEveryoneClaim.ToString(),
                instance.AllowGuestsToAccessO365GroupContent.ToString(),
                ((int)instance.SharingCapabilities).ToString(),
                ((int)instance.ODBSharingCapabilities).ToString(),
                ((int)instance.SharingDomainRestrictionMode).ToString(),
            };

            return Ellavan.Spa.Common.CsvHelper.Join(args);
        }

        public static Tenant ConvertFromCsv(string csv)
        {
            // Asks for nine fields, the count that ConvertToCsv writes; if a column is added or
            // removed, this number must change with it.
            string[] data = Ellavan.Spa.Common.CsvHelper.Split(csv, 9);

            // bool.Parse and int.Parse throw FormatException on malformed text. The casts from int
            // to the enums do not check whether the number is a defined member, so unknown values
            // pass through unchanged.
            return new Tenant(
                data[0],
                data[1],
                data[2],
                bool.Parse(data[3]),
                bool.Parse(data[4]),
                bool.Parse(data[5]),
                (SharingCapabilities)int.Parse(data[6]),
                (SharingCapabilities)int.Parse(data[7]),
                (SharingDomainRestrictionMode)int.Parse(data[8])
                );
        }

        public static string Header => csvHeader;
    }
}
