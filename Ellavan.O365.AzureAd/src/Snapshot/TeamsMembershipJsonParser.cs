/*
 * Turns a list of member entries into ConversationMember items on a TeamMembership. Entries whose
 * id is missing or not a Guid are dropped without a trace, and the remaining fields fall back to
 * defaults when absent.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.O365.AzureAd.Snapshot
{
	class TeamsMembershipJsonParser
	{
		public static readonly string OwnerRole = "owner";

		/// <summary>
		/// Parse members response
		/// https://msdn.microsoft.com/en-us/microsoft-teams/graph/group_list-members
		/// </summary>
		public static void Parse(
			IEnumerable<JsonVal> values,
			TeamMembership item)
		{
			foreach (var teamMemberValue in values)
			{
				var member = Create(teamMemberValue.GetNodeValue());
				if (member == null)
				{
					continue;
				}

				item.Members.Add(member);
			}
		}

		public static ConversationMember Create(
			JsonNode response)
		{
			if (!response.TryGetValue("id", out var rawId))
			{
				return null;
			}

			var id = Guid.TryParse(rawId, out var outId);
			if (!id)
			{
				return null;
			}

			var result = new ConversationMember()
			{
				ObjectId = outId,
			};
			var parser = new JsonPropertyParser(response, outId);

			result.DisplayName = parser.GetValue("displayName", true);
			result.UPN = parser.GetValue("userPrincipalName", true);

			result.UserType = parser.GetValue("userType", true);
			result.Email = parser.GetValue("email", false);

			result.JobTitle = parser.GetValue("jobTitle", string.Empty, false);
			// The positional arguments follow the named order used in TeamsJsonParser: default
			// false, wrong values not traced, absence traced. Members responses do not select this
			// field, so it comes out false.
			result.OnPremisesSyncEnabled = parser.GetBoolValue("onPremisesSyncEnabled", false, false, true);

			return result;
		}
	}
}
