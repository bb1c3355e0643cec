/*
 * Immutable pair of a user id and a name, with a two-field positional CSV conversion laid out like
 * SPGroup.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

// ReSharper disable once CheckNamespace

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal class SPUser
	{
		private readonly int _id;
		private readonly string _name;


		public SPUser(int id, string name)
		{
			_id = id;
			_name = name;
		}


		public int Id => _id;

		public string Name => _name;


		public static string ConvertToCsv(SPUser value)
		{

			var values = new string[2];

			values[0] = value.Id.ToString();
			values[1] = value.Name;

			return CsvHelper.Join(values);
		}

		public static SPUser ConvertFromCsv(string value)
		{

			var values = CsvHelper.Split(value, 2);

			// The name is taken as read without parsing, so only the id field can make this throw.
			return new SPUser(int.Parse(values[0]), values[1]);
		}
	}
}
