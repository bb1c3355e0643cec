namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection
{
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums;
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using System.Text;

    /// <summary>
    /// SpoObject data.
    /// </summary>
    internal class SpoObject
    {
        /// <summary>
        /// All fields are readonly and set once in the constructor, so an instance never changes
        /// after it is parsed.
        /// </summary>
        private readonly int id;
        private readonly string url;
        private readonly string name;
        private readonly int parentId;
        /// <summary>
        /// Stored as the enum but written to CSV as its integer value, so enum member numbers must
        /// stay stable for stored rows to read back the same.
        /// </summary>
        private readonly SpoObjectType type;
        private readonly bool hasUniquePermissions;
        private readonly string sharePointOnlineId;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpoObject"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="url">Url.</param>
        /// <param name="name">Name.</param>
        /// <param name="parentId">Parent identifier.</param>
        /// <param name="sharePointOnlineId">SharePoint online identifier.</param>
        /// <param name="type">Spo object type.</param>
        /// <param name="hasUniquePermissions">HasUniquePermissions.</param>
        public SpoObject(int id, string url, string name, int parentId,
            string sharePointOnlineId, SpoObjectType type, bool hasUniquePermissions)
        {
            this.id = id;
            this.url = url;
            this.name = name;
            this.parentId = parentId;
            this.type = type;
            this.hasUniquePermissions = hasUniquePermissions;
            this.sharePointOnlineId = sharePointOnlineId;
        }

        /// <summary>
        /// Gets identifier.
        /// </summary>
        /// <value>
        /// Identifier.
        /// </value>
        public int Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets url.
        /// </summary>
        /// <value>
        /// Url.
        /// </value>
        public string Url
        {
            get
            {
                return this.url;
            }
        }

        /// <summary>
        /// Gets name.
        /// </summary>
        /// <value>
        /// Name.
        /// </value>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets parent identifier.
        /// </summary>
        /// <value>
        /// Parent identifier.
        /// </value>
        public int ParentId
        {
            get
            {
                return this.parentId;
            }
        }

        /// <summary>
        /// Gets SharePoint online identifier.
        /// </summary>
        /// <value>
        /// SharePoint online identifier.
        /// </value>
        public string SharePointOnlineId
        {
            get
            {
                return this.sharePointOnlineId;
            }
        }

        /// <summary>
        /// Gets spo object type.
        /// </summary>
        /// <value>
        /// Spo object type.
        /// </value>
        public SpoObjectType Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Gets HasUniquePermissions.
        /// </summary>
        /// <value>
        /// HasUniquePermissions.
        /// </value>
        public bool HasUniquePermissions
        {
            get
            {
                return this.hasUniquePermissions;
            }
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Every field is followed by "; ", including the last, so the text always ends with a
            // trailing separator.
            return new StringBuilder()
                .Append("Id: ")
                .Append(this.Id)
                .Append("; ")

                .Append("Url: ")
                .Append(this.Url)
                .Append("; ")

                .Append("Name: ")
                .Append(this.Name)
                .Append("; ")

                .Append("ParentId: ")
                .Append(this.ParentId)
                .Append("; ")

                .Append("SharePointOnlineId: ")
                .Append(this.SharePointOnlineId)
                .Append("; ")

                .Append("Type: ")
                .Append(this.Type)
                .Append("; ")

                .Append("HasUniquePermissions: ")
                .Append(this.HasUniquePermissions)
                .Append("; ")

                .ToString();
        }

        /// <summary>
        /// Converts to Csv string.
        /// </summary>
        /// <param name="entity">Entity.</param>
        /// <returns>String in Csv format.</returns>
        public static string ConvertToCsv(SpoObject entity)
        {
            // Column order here must match the indexes read back in ConvertFromCsv: id, url, name,
            // parentId, SharePoint Online id, type, unique-permissions flag. Reordering one side
            // without the other silently swaps fields or fails parsing.
            var csv = new[]
            {
                entity.Id.ToString(),
                entity.Url,
                entity.Name,
                entity.ParentId.ToString(),
                entity.SharePointOnlineId,
                ((int)entity.Type).ToString(),
                entity.HasUniquePermissions.ToString(),
            };

            return CsvHelper.Join(csv);
        }

        /// <summary>
        /// Converts to SpoObject from Csv.
        /// </summary>
        /// <param name="str">String in Csv format.</param>
        /// <returns>SpoObject.</returns>
        public static SpoObject ConvertFromCsv(string str)
        {
            // Splits into seven columns, the same count that ConvertToCsv writes; a row with a
            // different layout is not read as a valid object.
            var split = CsvHelper.Split(str, 7);

            // int.Parse and bool.Parse throw on a malformed column rather than defaulting, so one
            // bad row stops the enumeration at that point.
            return new SpoObject(
                id: int.Parse(split[0]),
                url: split[1],
                name: split[2],
                parentId: int.Parse(split[3]),
                sharePointOnlineId: split[4],
                type: (SpoObjectType)int.Parse(split[5]),
                hasUniquePermissions: bool.Parse(split[6])
            );
        }
    }
}
