/*
 * Holds a user's id and name and converts them to and from a two-field CSV line, id first.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection
{
	internal class SPUser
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

		public SPUser(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public static string ConvertToCsv(SPUser u)
		{
			string[] words = new string[2];
			words[0] = u.Id.ToString();
			words[1] = u.Name;
			return CsvHelper.Join(words);
		}

		public static SPUser ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 2);
			// The id is the only parsed field here, and int.Parse throws on a non-numeric id; the
			// name is used as Split returns it.
			return new SPUser(int.Parse(words[0]), words[1]);
		}
	}
}
