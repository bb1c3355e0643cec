/*
 * Holds the properties of one site collection, with its settings stored as enums and an optional
 * team link, and converts it to and from a fourteen-column CSV row. The constructor fixes most
 * fields, but TeamName, TeamId and IsDefaultChannel have setters so they can be filled in after
 * construction. HEADER, ConvertToCsv and ConvertFromCsv share one column order, so a new field
 * must be added at the same position in all three. ToString gives a JSON-like summary that is
 * separate from the CSV format.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    using System;
    using System.Text;

    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.Spa.Common;

    internal class SiteCollection
    {
        #region c'tor
        /// <summary>
        /// Stores every argument as given with no checks, so null strings are kept. ConvertFromCsv
        /// passes the fourteen CSV fields in this parameter order.
        /// </summary>
        public SiteCollection(
            int id,
            string url,
            string name,
            string sharePointOnlineId,
            int rootSiteId,
            bool restrictLimitedAccessPermissions,
            LockStatus lockStatus,
            SiteCollectionType type,
            SharingCapabilities sharingCapabilities,
            DenyAddAndCustomizePages denyAddAndCustomizePages,
            SharingDomainRestrictionMode sharingDomainRestrictionMode,
            string teamName,
            string teamId,
            bool isDefaultChannel)
        {
            this.id = id;
            this.url = url;
            this.name = name;
            this.sharePointOnlineId = sharePointOnlineId;
            this.rootSiteId = rootSiteId;
            this.restrictLimitedAccessPermissions = restrictLimitedAccessPermissions;
            this.lockStatus = lockStatus;
            this.type = type;
            this.sharingCapabilities = sharingCapabilities;
            this.denyAddAndCustomizePages = denyAddAndCustomizePages;
            this.sharingDomainRestrictionMode = sharingDomainRestrictionMode;
            this.teamName = teamName;
            this.teamId = teamId;
            this.isDefaultChannel = isDefaultChannel;
        }
        #endregion

        #region csv serialization support
        /// <summary>
        /// Lists the column names in the order ConvertToCsv writes and ConvertFromCsv reads them.
        /// It is built once, when the class is first used.
        /// </summary>
        private readonly static string HEADER = CsvHelper.Join(new string[] {
            "id",
            "url",
            "name",
            "sharePointOnlineId",
            "rootSiteId",
            "restrictLimitedAccessPermissions",
            "lockStatus",
            "type",
            "sharingCapabilities",
            "denyAddAndCustomizePages",
            "sharingDomainRestrictionMode",
            "teamName",
            "teamId",
            "isDefaultChannel"
        });

        /// <summary>
        /// CSV header
        /// </summary>
        public static string Header => HEADER;

        /// <summary>
        /// Enums are written as integers and bools as "True" or "False" through bool.ToString. For
        /// example, a LockStatus whose value is 2 becomes the field "2". The last three entries
        /// read the backing fields, which hold the same values as TeamName, TeamId and
        /// IsDefaultChannel.
        /// </summary>
        public static string ConvertToCsv(SiteCollection item)
        {
            return CsvHelper.Join(new string[] {
                item.Id.ToString(),
                item.Url,
                item.Name,
                item.SharePointOnlineId,
                item.RootSiteId.ToString(),
                item.RestrictLimitedAccessPermissions.ToString(),
                ((int)item.LockStatus).ToString(),
                ((int)item.Type).ToString(),
                ((int)item.SharingCapabilities).ToString(),
                ((int)item.DenyAddAndCustomizePages).ToString(),
                ((int)item.SharingDomainRestrictionMode).ToString(),
                item.teamName,
                item.teamId,
                item.isDefaultChannel.ToString()
            });
        }

        /// <summary>
        /// Reads fields by fixed index. v[0] and v[4] go through int.Parse, and v[5] and v[13] go
        /// through bool.Parse, which accepts the "True"/"False" text that ConvertToCsv writes. v[6]
        /// to v[10] are integers cast to their enums without checking that the value is defined.
        /// Non-numeric or non-boolean text in those positions throws FormatException.
        /// </summary>
        public static SiteCollection ConvertFromCsv (string csv)
        {
            string[] v = CsvHelper.Split(csv, 14);
            return new SiteCollection(
                int.Parse(v[0]),
                v[1],
                v[2],
                v[3],
                int.Parse(v[4]),
                bool.Parse(v[5]),
                (LockStatus)int.Parse(v[6]),
                (SiteCollectionType)int.Parse(v[7]),
                (SharingCapabilities)int.Parse(v[8]),
                (DenyAddAndCustomizePages)int.Parse(v[9]),
                (SharingDomainRestrictionMode)int.Parse(v[10]),
                v[11],
                v[12],
                bool.Parse(v[13])
            );
        }
        #endregion

        #region members
        private readonly int id;
        private readonly string url;
        private readonly string name;
        private readonly string sharePointOnlineId;
        private readonly int rootSiteId;
        private readonly bool restrictLimitedAccessPermissions;
        private readonly LockStatus lockStatus;
        private readonly SiteCollectionType type;
        private readonly SharingCapabilities sharingCapabilities;
        private readonly DenyAddAndCustomizePages denyAddAndCustomizePages;
        private readonly SharingDomainRestrictionMode sharingDomainRestrictionMode;
        /// <summary>
        /// These three fields are not readonly because their properties have setters, and they are
        /// the only mutable state in the class.
        /// </summary>
        private string teamName;
        private string teamId;
        private bool isDefaultChannel;
        #endregion

        #region properties
        public int Id => id;
        public string Url => url;
        public string Name => name;
        public string SharePointOnlineId => sharePointOnlineId;
        public int RootSiteId => rootSiteId;
        public bool RestrictLimitedAccessPermissions => restrictLimitedAccessPermissions;
        public LockStatus LockStatus => lockStatus;
        public SiteCollectionType Type => type;
        public SharingCapabilities SharingCapabilities => sharingCapabilities;
        public DenyAddAndCustomizePages DenyAddAndCustomizePages => denyAddAndCustomizePages;
        public SharingDomainRestrictionMode SharingDomainRestrictionMode => sharingDomainRestrictionMode;
        public string TeamName 
        { 
            get => teamName; 
            set => teamName = value; 
        }

        public string TeamId 
        { 
            get => teamId; 
            set => teamId = value; 
        }

        public bool IsDefaultChannel 
        { 
            get => isDefaultChannel; 
            set => isDefaultChannel = value;
        }
        #endregion

        #region overrides
        /// <summary>
        /// Enums are appended through StringBuilder.Append(object), so here they appear as member
        /// names, while the CSV holds their integers. Strings and isDefaultChannel are placed
        /// between quotes exactly as they are.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder("{")
                .Append("\"id\":").Append(id).Append(",")
                .Append("\"url\":\"").Append(url).Append("\",")
                .Append("\"name\":\"").Append(name).Append("\",")
                .Append("\"sharePointOnlineId\":\"").Append(sharePointOnlineId).Append("\",")
                .Append("\"rootSiteId\":").Append(rootSiteId).Append(",")
                .Append("\"restrictLimitedAccessPermissions\":").Append(restrictLimitedAccessPermissions).Append(",")
                .Append("\"lockStatus\":").Append(lockStatus).Append(",")
                .Append("\"type\":").Append(type).Append(",")
                .Append("\"sharingCapabilities\":").Append(sharingCapabilities).Append(",")
                .Append("\"denyAddAndCustomizePages\":").Append(denyAddAndCustomizePages).Append(",")
                .Append("\"sharingDomainRestrictionMode\":").Append(sharingDomainRestrictionMode).Append(",")
                .Append("\"teamName\":\"").Append(teamName).Append("\",")
                .Append("\"teamId\":\"").Append(teamId).Append("\",")
                .Append("\"isDefaultChannel\":\"").Append(isDefaultChannel).Append("\",")
                .Append('}')
                .ToString();
        }
        #endregion
    }
}
