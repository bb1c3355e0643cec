/*
 * Immutable pair of a group id and a name, with a two-field positional CSV conversion.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

// ReSharper disable once CheckNamespace

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal class SPGroup
	{
		private readonly int _id;
		private readonly string _name;


		public SPGroup(int id, string name)
        {
			_id = id;
			_name = name;
		}


		public int Id => _id;

		public string Name => _name;


		public static string ConvertToCsv(SPGroup value)
		{

			var values = new string[2];

			values[0] = value.Id.ToString();
			// Name is passed in unchanged, so any quoting of separators or quotes inside it is
			// left to CsvHelper.Join.
			values[1] = value.Name;

			return CsvHelper.Join(values);
		}

		public static SPGroup ConvertFromCsv(string value)
		{

			var values = CsvHelper.Split(value, 2);

			return new SPGroup(int.Parse(values[0]), values[1]);
		}
	}
}
