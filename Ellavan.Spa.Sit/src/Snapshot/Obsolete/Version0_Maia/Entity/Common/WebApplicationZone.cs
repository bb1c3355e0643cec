/*
 * Pairs a web application id with a Zone and converts the pair to and from a two-field CSV line,
 * id first, then the zone's integer value.
 */
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class WebApplicationZone
	{
		private readonly int webAppId;

		private readonly Zone zone;

		public int WebAppId
		{
			get
			{
				return webAppId;
			}
		}

		public Zone Zone
		{
			get
			{
				return zone;
			}
		}

		public WebApplicationZone(int webAppId, Zone zone)
		{
			this.webAppId = webAppId;
			this.zone = zone;
		}

		public static string ConvertToCsv(WebApplicationZone wap)
		{
			string[] words = new string[2];
			words[0] = wap.WebAppId.ToString();
			words[1] = ((int)wap.Zone).ToString();
			return CsvHelper.Join(words);
		}

		public static WebApplicationZone ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 2);
			// The cast to Zone takes any integer, so a number with no named Zone member loads
			// without error; a non-numeric field throws.
			return new WebApplicationZone(int.Parse(words[0]), (Zone)int.Parse(words[1]));
		}
	}
}
