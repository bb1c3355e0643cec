/*
 * Decodes the given name once, at construction. It then reports whether the claim encoding parsed,
 * and whether MemberSearchLookup judges the decoded claim resolvable, asked again on each read of
 * IsAzureAdName.
 */
using Common.Logging;
using Ellavan.Common.DcLib.Utils;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership
{
	public class ClaimEncodedNameValidator
	{
		private ClaimDecoding m_decoding;

		public bool IsValidEncoding
		{
			get
			{
				return m_decoding.IsValid;
			}
		}

		public bool IsAzureAdName
		{
			get
			{
				return MemberSearchLookup.IsResolvableClaim( m_decoding );
			}
		}

		public ClaimEncodedNameValidator(string name)
		{
			m_decoding = new ClaimDecoding(name);
		}
	}
}
