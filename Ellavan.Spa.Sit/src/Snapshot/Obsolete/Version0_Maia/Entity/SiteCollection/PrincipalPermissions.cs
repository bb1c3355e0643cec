/*
 * Links a principal to a level id and an object id, and converts that triple to and from a
 * three-field CSV line in the order principal, level, object.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection
{
	internal class PrincipalPermissions
	{
		private readonly int principalId;

		private readonly int levelId;

		private readonly int spObjectId;

		public int PrincipalId
		{
			get
			{
				return principalId;
			}
		}

		public int LevelId
		{
			get
			{
				return levelId;
			}
		}

		public int SpObjectId
		{
			get
			{
				return spObjectId;
			}
		}

		public PrincipalPermissions(int principalId, int levelId, int spObjectId)
		{
			this.principalId = principalId;
			this.levelId = levelId;
			this.spObjectId = spObjectId;
		}

		public static string ConvertToCsv(PrincipalPermissions pp)
		{
			string[] words = new string[3];
			words[0] = pp.PrincipalId.ToString();
			words[1] = pp.LevelId.ToString();
			words[2] = pp.SpObjectId.ToString();
			// For principal 4, level 2 and object 10, the fields passed to CsvHelper.Join are "4",
			// "2" and "10".
			return CsvHelper.Join(words);
		}

		public static PrincipalPermissions ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 3);
			// Fields are read back by the same positions ConvertToCsv writes them to.
			return new PrincipalPermissions(int.Parse(words[0]), int.Parse(words[1]), int.Parse(words[2]));
		}
	}
}
