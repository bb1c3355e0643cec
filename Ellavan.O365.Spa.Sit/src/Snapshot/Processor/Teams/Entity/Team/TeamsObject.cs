/*
 * Describes one team item as an ISpoObject whose Type is always ListItemFile. Ids, url, name and
 * SharePoint Online id are fixed at construction, while Taxonomies is settable later. ToString
 * lists every field including OldId, but the CSV row and Header carry only five columns and leave
 * OldId out.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team
{
    using System.Text;

    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
    using Ellavan.Spa.Common;

    internal class TeamsObject : ISpoObject
    {
        private readonly int id;
        private readonly int oldId;
        private readonly string url;
        private readonly string name;
        private readonly string sharePointOnlineId;
        /// <summary>
        /// Only mutable field; it stays null until the Taxonomies setter runs, so a row written
        /// before then has no taxonomy value.
        /// </summary>
        private string taxonomies;

        public TeamsObject(int id, int oldId, string url, string name, string sharePointOnlineId)
        {
            this.id = id;
            this.oldId = oldId;
            this.url = url;
            this.name = name;
            this.sharePointOnlineId = sharePointOnlineId;
        }

        /// <summary>
        /// Five columns with no OldId; order must match the fields array in ConvertToCsv.
        /// </summary>
        private static readonly string header =
            CsvHelper.Join("Id", "Url", "Name", "SharePointOnlineId", "Taxonomies");

        public int Id => this.id;
        public int OldId => this.oldId;
        public string Url => this.url;
        public string Name => this.name;
        public string SharePointOnlineId => this.sharePointOnlineId;
        public string Taxonomies { get => this.taxonomies; set => this.taxonomies = value; }
        /// <summary>
        /// Fixed value, not derived from the item's data.
        /// </summary>
        public SpoObjectType Type => SpoObjectType.ListItemFile;

        public override string ToString()
        {
            // Builds "Name:value;" pairs in field order, e.g. Id 7 and OldId 3 start
            // "Id:7;OldId:3;Url:"; a null Url or Taxonomies leaves its value empty.
            return new StringBuilder("Id")
                .Append(":")
                    .Append(this.Id).Append(";")
                .Append("OldId").Append(":")
                    .Append(this.OldId).Append(";")
                .Append("Url").Append(":")
                    .Append(this.Url).Append(";")
                .Append("Name").Append(":")
                    .Append(this.Name).Append(";")
                .Append("SharePointOnlineId").Append(":")
                    .Append(this.SharePointOnlineId).Append(";")
                .Append("Taxonomies").Append(":")
                    .Append(this.Taxonomies).Append(";")
                .ToString();
        }

        public static string ConvertToCsv(TeamsObject teamObject)
        {
            var fields = new string[5];

            // Index order must follow Header: Id, Url, Name, SharePointOnlineId, Taxonomies.
            fields[0] = teamObject.Id.ToString();
            fields[1] = teamObject.Url;
            fields[2] = teamObject.Name;
            fields[3] = teamObject.SharePointOnlineId;
            fields[4] = teamObject.Taxonomies;

            return CsvHelper.Join(fields);
        }

        public static string Header => header;
    }
}
