/*
 * Wraps a single principal id and writes it as, or reads it from, a one-field CSV line.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.SiteCollection
{
	internal class Administrator
	{
		private readonly int principalId;

		public int PrincipalId
		{
			get
			{
				return principalId;
			}
		}

		public Administrator(int principalId)
		{
			this.principalId = principalId;
		}

		public static string ConvertToCsv(Administrator adm)
		{
			string[] words = new string[1];
			words[0] = adm.PrincipalId.ToString();
			return CsvHelper.Join(words);
		}

		public static Administrator ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 1);
			// int.Parse throws when the field is empty, non-numeric or beyond the int range.
			return new Administrator(int.Parse(words[0]));
		}
	}
}
