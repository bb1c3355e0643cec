/*
 * Holds an immutable object record: numeric id, url, name, parent id, an online id string, a type
 * and a unique-permissions flag. ToString renders it as labelled lines for display, while
 * ConvertToCsv and ConvertFromCsv round-trip it through one seven-column line ordered as in
 * Header.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    class SpoObject
    {
        private readonly int id;
        private readonly string url;
        private readonly string name;
        private readonly int parentId;
        private readonly string sharePointOnlineId;
        private readonly Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType type;
        private readonly bool hasUniquePermissions;

        public SpoObject(int id, string url, string name, int parentId, string sharePointOnlineId, Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType type, bool hasUniquePermissions)
        {
            this.id = id ;
            this.url = url;
            this.name = name;
            this.parentId = parentId;
            this.type = type;
            this.hasUniquePermissions = hasUniquePermissions;
            this.sharePointOnlineId = sharePointOnlineId;
        }

        static readonly string header = Ellavan.Spa.Common.CsvHelper.Join("Id", "Url", "Name", "ParentId", "SharePointOnlineId", "Type", "HasUniquePermissions");

        public int Id => id;

        public string Url => url;

        public string Name => name;

        public int ParentId => parentId;

        public string SharePointOnlineId => sharePointOnlineId;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType Type => type;
        public bool HasUniquePermissions => hasUniquePermissions;

        public override string ToString()
        {
            // Appending the enum directly writes its member name, unlike ConvertToCsv, which
            // writes its number.
            return new System.Text.StringBuilder("Id: ")
               .Append(Id).Append("\r\nUrl: ")
               .Append(Url).Append("\r\nName: ")
               .Append(Name).Append("\r\nParentId: ")
               .Append(ParentId).Append("\r\nSharePointOnlineId: ")
               .Append(SharePointOnlineId).Append("\r\nType: ")
               .Append(Type).Append("\r\nHasUniquePermissions: ")
               .Append(HasUniquePermissions).Append("\r\n")
               .ToString();
        }


        /// <summary>
        /// Type is stored as its underlying integer rather than its name, so ConvertFromCsv can
        /// restore it with int.Parse and a cast. Renaming enum members keeps existing lines
        /// readable, but renumbering them would change what those lines mean.
        /// </summary>
        public static string ConvertToCsv(SpoObject spoObject)
        {
            return Ellavan.Spa.Common.CsvHelper.Join(
                spoObject.Id.ToString(),
                spoObject.Url,
                spoObject.Name,
                spoObject.ParentId.ToString(),
                spoObject.SharePointOnlineId,
                ((int)spoObject.Type).ToString(),
                spoObject.HasUniquePermissions.ToString());
        }

        public static SpoObject ConvertFromCsv(string text)
        {
            // Seven fields are requested and read by position. The cast to the enum accepts any
            // integer without checking that a member with that value exists, so an unknown number
            // yields an enum value with no name.
            var items = Ellavan.Spa.Common.CsvHelper.Split(text, 7);
            return new SpoObject(
                int.Parse(items[0]),
                items[1],
                items[2],
                int.Parse(items[3]),
                items[4],
                (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType) int.Parse(items[5]),
                bool.Parse(items[6]));
        }

        public static string Header => header;
    }
}
