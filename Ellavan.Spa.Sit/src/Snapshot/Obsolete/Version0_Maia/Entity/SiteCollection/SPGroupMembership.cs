/*
 * Records that a principal belongs to a group, as a pair of ids, and converts the pair to and from
 * a two-field CSV line.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection
{
	internal class SPGroupMembership
	{
		private readonly int principalId;

		private readonly int spGroupId;

		public int PrincipalId
		{
			get
			{
				return principalId;
			}
		}

		public int SpGroupId
		{
			get
			{
				return spGroupId;
			}
		}

		public SPGroupMembership(int principalId, int spGroupId)
		{
			this.principalId = principalId;
			this.spGroupId = spGroupId;
		}

		public static string ConvertToCsv(SPGroupMembership sgm)
		{
			string[] words = new string[2];
			words[0] = sgm.PrincipalId.ToString();
			words[1] = sgm.SpGroupId.ToString();
			return CsvHelper.Join(words);
		}

		public static SPGroupMembership ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 2);
			// Field order is principal then group, matching ConvertToCsv; reading them the other
			// way round would silently swap the ids.
			return new SPGroupMembership(int.Parse(words[0]), int.Parse(words[1]));
		}
	}
}
