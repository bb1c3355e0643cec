/*
 * Holds a group's numeric id and title and converts it to and from a two-field CSV line, with
 * ToString giving a labelled Id and Title form.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using System.Text;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection
{
    class SpoGroup
    {
        public SpoGroup(int id, string title)
        {
            Id = id;
            Title = title;
        }

        public int Id { get; }
        public string Title { get; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("{");

            builder
                .Append("Id=").Append(Id).Append(", ")
                .Append("Title=").Append(Title).Append(", ");

            return builder.ToString();
        }

        public static string ConvertToCsv(SpoGroup entry)
        {
            string[] parts = new string[]
            {
                entry.Id.ToString(),
                entry.Title,
            };

            return CsvHelper.Join(parts);
        }

        public static SpoGroup ConvertFromCsv(string content)
        {
            // Index 0 is parsed as the id and index 1 is kept as the title string, the order in
            // which ConvertToCsv writes them.
            string[] parts = CsvHelper.Split(content, numberOfParts: 2);

            return new SpoGroup(id: int.Parse(parts[0]), title: parts[1]);
        }
    }
}
