/*
 * Holds an immutable group id, title and flag. It renders them as labelled CRLF-separated lines
 * for display and converts them to and from one CSV line ordered as in Header.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    class SpoGroup
    {
        private readonly int id;
        private readonly string title;
        private readonly bool isFakeGroup;
        public SpoGroup(int id, string title, bool isFakeGroup)
        {
            this.id = id;
            this.title = title;
            this.isFakeGroup = isFakeGroup;
        }

        static readonly string header = Ellavan.Spa.Common.CsvHelper.Join("Id", "Title", "IsFakeGroup");

        public int Id  => id;
        public string Title => title;
        public bool IsFakeGroup => isFakeGroup;

        public override string ToString()
		{
			return new System.Text.StringBuilder("Id: ")
				.Append(Id).Append("\r\nTitle: ")
				.Append(Title).Append("\r\nIsFakeGroup: ")
				.Append(IsFakeGroup).Append("\r\n").ToString();
		}

        /// <summary>
        /// Title is the only text column and goes in as is; Id and the flag are written as text and
        /// read back by int.Parse and bool.Parse in ConvertFromCsv.
        /// </summary>
        public static string ConvertToCsv(SpoGroup group)
        {
            return Ellavan.Spa.Common.CsvHelper.Join(group.Id.ToString(), group.Title, group.IsFakeGroup.ToString());
        }

        public static SpoGroup ConvertFromCsv(string text)
        {
            var items = Ellavan.Spa.Common.CsvHelper.Split(text, 3);
            return new SpoGroup(int.Parse(items[0]), items[1], bool.Parse(items[2]));
        }

        public static string Header => header;
    }
}
