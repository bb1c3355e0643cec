/*
 * Fills a Team object from a team JSON node. Create is the entry point: it rejects nodes without a
 * Guid id, sets ObjectId, and then passes the node to Parse. Parse copies the top-level string and
 * boolean fields, then reads the three optional settings objects, each with its own
 * JsonPropertyParser over its sub-node. When a sub-node is absent, a warning is traced and that
 * settings object keeps whatever values the Team already held. SupportedFields names the same
 * fields Parse reads, so a field added to one must be added to the other.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamsJsonParser
	{
		/// <summary>The team fields that Parse and Create read (the request's $select).</summary>
		public static readonly string[] SupportedFields =
		{
			"id", "displayName", "description", "visibility", "internalId", "isArchived",
			"isMembershipLimitedToOwners", "memberSettings", "guestSettings", "messagingSettings"
		};

		public static void Parse(
			JsonNode response,
			Team item)
		{
			// The parser receives item.ObjectId, so ObjectId must be set before Parse runs; Create
			// sets it first.
			var propertyParser = new JsonPropertyParser(response, item.ObjectId);

			// Only description is read with false as the second argument; the other three string
			// fields pass true.
			item.DisplayName = propertyParser.GetValue("displayName", true);
			item.Description = propertyParser.GetValue("description", false);
			item.Visibility = propertyParser.GetValue("visibility", true);
			item.InternalId = propertyParser.GetValue("internalId", true);


			// isArchived and isMembershipLimitedToOwners are required: a missing or unparseable
			// value is traced and the default is used.
			item.IsArchived = propertyParser.GetBoolValue("isArchived", false, true, true);
			item.IsMembershipLimitedToOwners =
				propertyParser.GetBoolValue("isMembershipLimitedToOwners",
					defaultValue: false,
					traceWrong: true,
					traceAbsence: true);

			// memberSettings
			if (response.TryGetJsonNode("memberSettings", out var memberSettings))
			{
				// Parse writes into MemberSettings, GuestSettings and MessagingSettings without
				// creating them, so the Team must already hold those objects. Example: a
				// memberSettings node without allowDeleteChannels leaves AllowDeleteChannels true
				// and traces the absence.
				var memberPropertyParser = new JsonPropertyParser(memberSettings, item.ObjectId);
				// Inside a settings node that is present, every flag is required: a missing or
				// unparseable flag is traced and falls back to the default.
				item.MemberSettings.AllowCreateUpdateChannels = memberPropertyParser.GetBoolValue("allowCreateUpdateChannels", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MemberSettings.AllowCreatePrivateChannels = memberPropertyParser.GetBoolValue("allowCreatePrivateChannels", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MemberSettings.AllowDeleteChannels = memberPropertyParser.GetBoolValue("allowDeleteChannels", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MemberSettings.AllowAddRemoveApps = memberPropertyParser.GetBoolValue("allowAddRemoveApps", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MemberSettings.AllowCreateUpdateRemoveTabs = memberPropertyParser.GetBoolValue("allowCreateUpdateRemoveTabs", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MemberSettings.AllowCreateUpdateRemoveConnectors = memberPropertyParser.GetBoolValue("allowCreateUpdateRemoveConnectors", defaultValue: true, traceWrong: true, traceAbsence: true);
			}
			else
			{
				// Only the team id identifies this warning. Parsing continues with guestSettings,
				// and MemberSettings keeps its earlier values.
				Trace.TraceWarning("Could not parse response." + item.ObjectId + " Skipping.");
			}



			// guestSettings
			if (response.TryGetJsonNode("guestSettings", out var guestSettings))
			{
				var guestPropertyParser = new JsonPropertyParser(guestSettings, item.ObjectId);

				// Guest flags default to false, while the member and messaging flags default to
				// true. A guestSettings node with a non-boolean allowCreateUpdateChannels
				// therefore yields false.
				item.GuestSettings.AllowCreateUpdateChannels = guestPropertyParser.GetBoolValue("allowCreateUpdateChannels", defaultValue: false, traceWrong: true, traceAbsence: true);
				item.GuestSettings.AllowDeleteChannels = guestPropertyParser.GetBoolValue("allowDeleteChannels", defaultValue: false, traceWrong: true, traceAbsence: true);
			}
			else
			{
				Trace.TraceWarning("Could not parse response." + item.ObjectId + " Skipping.");
			}


			// messagingSettings
			if (response.TryGetJsonNode("messagingSettings", out var messagingSettings))
			{
				var messagingPropertyParser = new JsonPropertyParser(messagingSettings, item.ObjectId);
				// Messaging flags default to true, as the member flags do.
				item.MessagingSettings.AllowUserEditMessages = messagingPropertyParser.GetBoolValue("allowUserEditMessages", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MessagingSettings.AllowUserDeleteMessages = messagingPropertyParser.GetBoolValue("allowUserDeleteMessages", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MessagingSettings.AllowOwnerDeleteMessages = messagingPropertyParser.GetBoolValue("allowOwnerDeleteMessages", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MessagingSettings.AllowTeamMentions = messagingPropertyParser.GetBoolValue("allowTeamMentions", defaultValue: true, traceWrong: true, traceAbsence: true);
				item.MessagingSettings.AllowChannelMentions = messagingPropertyParser.GetBoolValue("allowChannelMentions", defaultValue: true, traceWrong: true, traceAbsence: true);
			}
			else
			{
				Trace.TraceWarning("Could not parse response." + item.ObjectId + " Skipping.");
			}

		}

		/// <summary>
		/// Returns null when there is no valid Guid id; any field missing after that is traced
		/// and takes its default.
		/// </summary>
		public static Team Create(JsonNode response)
		{
			// Without an id, Create returns null and Parse never runs, so the caller gets no Team
			// rather than one with an empty ObjectId.
			var id = response.TryGetValue("id", out var rawId);
			if (!id)
			{
				return null;
			}

			// An id that is present but not in Guid form, such as "abc", also yields null.
			var isId = Guid.TryParse(rawId, out var outId);
			if (!isId)
			{
				return null;
			}

			var result = new Team()
			{
				ObjectId = outId,
			};
			Parse(response, result);

			return result;
		}
	}
}
