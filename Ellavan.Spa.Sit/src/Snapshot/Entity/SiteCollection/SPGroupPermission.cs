/*
 * Immutable record tying a group id to a level id and an object id. It is converted to and from a
 * three-field CSV line by position.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

// ReSharper disable once CheckNamespace

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal class SPGroupPermission
	{
		private readonly int _spGroupId;
		private readonly int _spLevelId;
		private readonly int _spObjectId;


		public SPGroupPermission(int spGroupId, int spLevelId, int spObjectId)
		{
			_spGroupId = spGroupId;
			_spLevelId = spLevelId;
			_spObjectId = spObjectId;
		}


		public int SpGroupId => _spGroupId;

		public int SpLevelId => _spLevelId;

		public int SpObjectId => _spObjectId;


		public static string ConvertToCsv(SPGroupPermission value)
		{

			var values = new string[3];

			values[0] = value.SpGroupId.ToString();
			values[1] = value.SpLevelId.ToString();
			values[2] = value.SpObjectId.ToString();

			return CsvHelper.Join(values);
		}

		public static SPGroupPermission ConvertFromCsv(string value)
		{

			var values = CsvHelper.Split(value, 3);

			// Parsing mirrors ConvertToCsv slot for slot. Fields 3, 7 and 12 give group 3, level 7
			// and object 12, and a non-numeric field throws FormatException.
			return new SPGroupPermission(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]));
		}
	}
}
