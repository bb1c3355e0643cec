/*
 * Describes an object in a site collection by id, URL, name, parent id, type and whether it has
 * unique permissions, and converts it to and from a six-field CSV row. ConvertToCsv and
 * ConvertFromCsv share one field order, and ConvertFromCsv reads by position. Adding or moving a
 * field therefore means changing both methods and the count passed to CsvHelper.Split.
 */
using System.Text;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection
{
    internal class SpoObject
    {
        public SpoObject(
            int id,
            string url,
            string name,
            int parentId,
            SpoObjectType type,
            bool hasUniquePermissions)
        {
            this.Id = id;
            this.Url = url;
            this.Name = name;
            this.ParentId = parentId;
            this.Type = type;
            this.HasUniquePermissions = hasUniquePermissions;
        }

        public int Id { get; }
        public string Url { get; }
        public string Name { get; }
        public int ParentId { get; }
        public SpoObjectType Type { get; }
        public bool HasUniquePermissions { get; }

        public override string ToString()
        {
            var builder = new StringBuilder("{");
            builder = builder
                .Append($" {nameof(this.Id)} = {this.Id};")
                .Append(" ")
                .Append($"{nameof(this.Url)} = {this.Url};")
                .Append(" ")
                .Append($"{nameof(this.Name)} = {this.Name};")
                .Append(" ")
                .Append($"{nameof(this.ParentId)} = {this.ParentId};")
                .Append(" ")
                .Append($"{nameof(this.Type)} = {this.Type};")
                .Append(" ")
                .Append($"{nameof(this.HasUniquePermissions)} = {this.HasUniquePermissions};");
            return builder.ToString();
        }

        public static string ConvertToCsv(SpoObject instance)
        {
            string[] forCsv =
            {
                instance.Id.ToString(),
                instance.Url,
                instance.Name,
                instance.ParentId.ToString(),
                instance.Type.ToString("D"),
                instance.HasUniquePermissions.ToString()
            };

            return CsvHelper.Join(forCsv);
        }

        public static SpoObject ConvertFromCsv(string instance)
        {
            var items = CsvHelper.Split(instance, totalItems: 6);
            return new SpoObject(
                int.Parse(items[0]),
                items[1],
                items[2],
                int.Parse(items[3]),
                (SpoObjectType)int.Parse(items[4]),
                bool.Parse(items[5]));
        }
    }
}
