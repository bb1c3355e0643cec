/*
 * Holds one immutable membership row that ties a sharing link id to a principal id and an inviting
 * id. It converts the row to and from a single CSV line whose column order matches Header.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
	public class SharingLinkMembership
	{
		private readonly int linkId;
		private readonly int principalId;
		private readonly int invitedBy;

		public SharingLinkMembership(int linkId, int principalId, int invitedBy)
		{
			this.linkId = linkId;
			this.principalId = principalId;
			this.invitedBy = invitedBy;
		}

		static readonly string header = Ellavan.Spa.Common.CsvHelper.Join("LinkId", "PrincipalId", "InvitedBy");
		
		public int LinkId => linkId;

		public int PrincipalId => principalId;

		public int InvitedBy => invitedBy;

		/// <summary>
		/// Writes the three ids in the same order as Header, so ConvertFromCsv can read the line
		/// back by position.
		/// </summary>
		public static string ConvertToCsv(SharingLinkMembership target)
		{
			return Ellavan.Spa.Common.CsvHelper.Join(target.LinkId.ToString(), target.PrincipalId.ToString(), target.InvitedBy.ToString());
		}

		public static SharingLinkMembership ConvertFromCsv(string csv)
		{
			var items = Ellavan.Spa.Common.CsvHelper.Split(csv, 3);
			return new SharingLinkMembership(int.Parse(items[0]), int.Parse(items[1]), int.Parse(items[2]));
		}

		public static string Header => header;
	}
}
