/*
 * Links a group to a level id and an object id and converts that triple to and from a three-field
 * CSV line: group first, then level, then object.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection
{
	internal class SPGroupPermission
	{
		private readonly int spGroupId;

		private readonly int spLevelId;

		private readonly int spObjectId;

		public int SpGroupId
		{
			get
			{
				return spGroupId;
			}
		}

		public int SpLevelId
		{
			get
			{
				return spLevelId;
			}
		}

		public int SpObjectId
		{
			get
			{
				return spObjectId;
			}
		}

		public SPGroupPermission(int spGroupId, int spLevelId, int spObjectId)
		{
			this.spGroupId = spGroupId;
			this.spLevelId = spLevelId;
			this.spObjectId = spObjectId;
		}

		/// <summary>
		/// A null argument fails with NullReferenceException at the first property read.
		/// </summary>
		public static string ConvertToCsv(SPGroupPermission spgp)
		{
			string[] words = new string[3];
			words[0] = spgp.SpGroupId.ToString();
			words[1] = spgp.SpLevelId.ToString();
			words[2] = spgp.SpObjectId.ToString();
			return CsvHelper.Join(words);
		}

		public static SPGroupPermission ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 3);
			// Each field goes through int.Parse, so a line with non-numeric text throws
			// FormatException instead of returning a partial object.
			return new SPGroupPermission(int.Parse(words[0]), int.Parse(words[1]), int.Parse(words[2]));
		}
	}
}
