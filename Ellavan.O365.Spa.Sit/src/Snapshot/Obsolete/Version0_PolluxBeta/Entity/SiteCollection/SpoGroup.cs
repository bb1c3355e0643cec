/*
 * Holds a group's integer id and title, renders them for display, and converts them to and from a
 * two-field CSV row. The id comes first and the title second, and ConvertFromCsv reads the fields
 * by those positions.
 */
using System.Text;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection
{
    internal class SpoGroup
    {
        public SpoGroup(int id, string title)
        {
            this.Id = id;
            this.Title = title;
        }

        public int Id { get; }
        public string Title { get; }

        public override string ToString()
        {
            // For Id 5 and Title "Owners" the result is "{ Id = 5; Title = Owners;".
            var builder = new StringBuilder("{");
            builder = builder
                .Append($" {nameof(this.Id)} = {this.Id};")
                .Append(" ")
                .Append($"{nameof(this.Title)} = {this.Title};");
            return builder.ToString();
        }

        public static string ConvertToCsv(SpoGroup instance)
        {
            string[] forCsv =
            {
                instance.Id.ToString(),
                instance.Title
            };

            return CsvHelper.Join(forCsv);
        }

        public static SpoGroup ConvertFromCsv(string instance)
        {
            // The title is taken as stored, with no parsing, while the id must be a valid Int32 or
            // int.Parse throws.
            var items = CsvHelper.Split(instance, totalItems: 2);
            return new SpoGroup(
                int.Parse(items[0]),
                items[1]);
        }
    }
}
