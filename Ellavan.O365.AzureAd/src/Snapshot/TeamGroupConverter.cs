/*
 * Builds a Team from its storage-string form. The string is split into a property dictionary, the
 * object id is extracted, and the display name, description and visibility are copied; every other
 * Team property keeps its default.
 */
using System;
using System.Collections.Generic;
using Ellavan.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class TeamGroupConverter
	{
		public static Team Convert(string team)
		{
			PropertyConverter propertyConverter;
			IDictionary<string, string> dictionary = StorageStringConvertor.ConvertFromStorageString(team);
			// Without a readable id the input is rejected and null is returned instead of a Team.
			if (!PropertyConverter.TryGetId(dictionary, team, StorageStringConvertor.ObjectIdPropName, out var id))
			{
				return null;
			}

			Team team2 = new Team
			{
				ObjectId = id
			};
			PropertyConverter propertyConverter2 = new PropertyConverter(dictionary, id);
			propertyConverter = propertyConverter2;
			// The display name is required and traced when absent; description and visibility
			// fall back to an empty string.
			team2.DisplayName = propertyConverter.GetValue("displayName", string.Empty, traceEmpty: true);
			team2.Description = propertyConverter.GetValue("description", string.Empty, traceEmpty: false);
			team2.Visibility = propertyConverter.GetValue("visibility", string.Empty, traceEmpty: false);
			return team2;
		}
	}
}
