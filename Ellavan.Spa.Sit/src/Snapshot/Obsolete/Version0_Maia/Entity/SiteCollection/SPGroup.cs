/*
 * Holds a group's id and name and converts them to and from a two-field CSV line.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection
{
	internal class SPGroup
	{
		private readonly int id;

		private readonly string name;

		public int Id
		{
			get
			{
				return id;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public SPGroup(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public static string ConvertToCsv(SPGroup g)
		{
			string[] words = new string[2];
			words[0] = g.Id.ToString();
			// The name is passed to CsvHelper.Join unchanged, so any handling of separators inside
			// it is left to that helper.
			words[1] = g.Name;
			return CsvHelper.Join(words);
		}

		public static SPGroup ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 2);
			return new SPGroup(int.Parse(words[0]), words[1]);
		}
	}
}
