/*
 * Holds one site collection's settings as an immutable record and converts it to and from a
 * ten-field CSV line. ConvertToCsv writes the fields in constructor order, storing the boolean as
 * text and each of the four enums as its underlying integer. ConvertFromCsv reads them back from
 * the same positions, so the two methods must change together. ToString gives a labelled form of
 * the same fields.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using System.Text;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common
{
    class SiteCollection
    {
        /// <summary>
        /// Stores every argument as given with no checks, so null strings and enum values with no
        /// named member are kept unchanged.
        /// </summary>
        public SiteCollection(int id, string url, string name, string spoId, int rootSiteId, bool restrictLimitedAccessPermissions, LockStatus lockStatus, SiteCollectionType type, SharingCapabilities sharingCapabilities, DenyAddAndCustomizePages denyAddAndCustomizePages)
        {
            Id = id;
            Url = url;
            Name = name;
            SharePointOnlineId = spoId;
            RootSiteId = rootSiteId;
            RestrictLimitedAccessPermissions = restrictLimitedAccessPermissions;
            LockStatus = lockStatus;
            Type = type;
            SharingCapabilities = sharingCapabilities;
            DenyAddAndCustomizePages = denyAddAndCustomizePages;
        }

        public int Id { get; }
        public string Url { get; }
        public string Name { get; }
        public string SharePointOnlineId { get; }
        public int RootSiteId { get; }
        public bool RestrictLimitedAccessPermissions { get; }
        public LockStatus LockStatus { get; }
        public SiteCollectionType Type { get; }
        public SharingCapabilities SharingCapabilities { get; }
        public DenyAddAndCustomizePages DenyAddAndCustomizePages { get; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("{");

            // Appends each property as Name=value in declaration order; enums print here by member
            // name, unlike the integer form ConvertToCsv uses.
            builder
                .Append("Id=").Append(Id).Append(", ")
                .Append("Url=").Append(Url).Append(", ")
                .Append("Name=").Append(Name).Append(", ")
                .Append("SharePointOnlineId=").Append(SharePointOnlineId).Append(", ")
                .Append("RootSiteId=").Append(RootSiteId).Append(", ")
                .Append("RestrictLimitedAccessPermissions=").Append(RestrictLimitedAccessPermissions).Append(", ")
                .Append("LockStatus=").Append(LockStatus).Append(", ")
                .Append("Type=").Append(Type).Append(", ")
                .Append("SharingCapabilities=").Append(SharingCapabilities).Append(", ")
                .Append("DenyAddAndCustomizePages=").Append(DenyAddAndCustomizePages).Append(", ")
                .Append('}');

            return builder.ToString();
        }

        public static string ConvertToCsv(SiteCollection entry)
        {
            // The order of this array is the storage format: index 0 is Id and index 9 is
            // DenyAddAndCustomizePages, matching the indices ConvertFromCsv reads. Enums are cast
            // to int, so an enum value of 3 is written as "3"; a stored line still reads correctly
            // after a member is renamed, but not after values are renumbered.
            string[] parts = new string[]
            {
                entry.Id.ToString(),
                entry.Url,
                entry.Name,
                entry.SharePointOnlineId,
                entry.RootSiteId.ToString(),
                entry.RestrictLimitedAccessPermissions.ToString(),
                ((int) entry.LockStatus).ToString(),
                ((int) entry.Type).ToString(),
                ((int) entry.SharingCapabilities).ToString(),
                ((int) entry.DenyAddAndCustomizePages).ToString(),
            };

            return CsvHelper.Join(parts);
        }

        public static SiteCollection ConvertFromCsv(string content)
        {
            // Asks for exactly ten parts, the count ConvertToCsv produces. int.Parse and
            // bool.Parse throw on text that is not a number or True/False, while the enum casts
            // accept any integer, including ones with no named member.
            string[] parts = CsvHelper.Split(content, numberOfParts: 10);

            return new SiteCollection(id: int.Parse(parts[0]), url: parts[1], name: parts[2], spoId: parts[3], rootSiteId: int.Parse(parts[4]),
                restrictLimitedAccessPermissions: bool.Parse(parts[5]), lockStatus: (LockStatus) int.Parse(parts[6]), type: (SiteCollectionType) int.Parse(parts[7]),
                sharingCapabilities: (SharingCapabilities) int.Parse(parts[8]), denyAddAndCustomizePages: (DenyAddAndCustomizePages) int.Parse(parts[9]));
        }
    }
}
