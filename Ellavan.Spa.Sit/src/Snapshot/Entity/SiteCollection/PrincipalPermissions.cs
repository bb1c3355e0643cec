/*
 * Immutable triple of a principal id, a level id and an object id. It is turned into a three-field
 * CSV line in constructor order and parsed back the same way.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

// ReSharper disable once CheckNamespace

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal class PrincipalPermissions
	{
		private readonly int _principalId;
		private readonly int _levelId;
		private readonly int _spObjectId;


		public PrincipalPermissions(int principalId, int levelId, int spObjectId)
		{
			_principalId = principalId;
			_levelId = levelId;
			_spObjectId = spObjectId;
		}


		public int PrincipalId => _principalId;

		public int LevelId => _levelId;

		public int SpObjectId => _spObjectId;


		public static string ConvertToCsv(PrincipalPermissions value)
		{

			var values = new string[3];

			values[0] = value.PrincipalId.ToString();
			values[1] = value.LevelId.ToString();
			values[2] = value.SpObjectId.ToString();

			return CsvHelper.Join(values);
		}

		public static PrincipalPermissions ConvertFromCsv(string value)
		{

			var values = CsvHelper.Split(value, 3);

			// Fields are read back by position only, so a 42 in slot 1 always becomes LevelId 42.
			// A non-numeric field throws FormatException.
			return new PrincipalPermissions(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]));
		}
	}
}
