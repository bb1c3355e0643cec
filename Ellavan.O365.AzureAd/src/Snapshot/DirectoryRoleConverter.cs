/*
 * Builds a DirectoryRole from one stored line. The line is split into named properties and the
 * object id is required. Display name, description and role template id are read with empty-string
 * defaults. The members property is read as a JSON list of expanded objects, and their ids become
 * member GUIDs.
 */
using System;
using System.Collections.Generic;
using Ellavan.AzureAd.Snapshot;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class DirectoryRoleConverter
	{
		public static DirectoryRole Convert(string line)
		{
			IDictionary<string, string> properties = StorageStringConvertor.ConvertFromStorageString(line);

			Guid id;
			// Without a readable object id the role cannot be keyed, so the whole line yields null
			// instead of a partial role.
			if (!PropertyConverter.TryGetId(properties, line, StorageStringConvertor.ObjectIdPropName, out id))
			{
				return null;
			}

			DirectoryRole role = new DirectoryRole {ObjectId = id};

			PropertyConverter converter = new PropertyConverter(properties, id);
			role.DisplayName = converter.GetValue(MsGraphAttributes.DisplayName, String.Empty, true);
			role.Description = converter.GetValue(MsGraphAttributes.Description, String.Empty, false);
			role.RoleTemplateId = converter.GetValue(MsGraphAttributes.RoleTemplateId, string.Empty, false);

			converter.SafePropAction(MsGraphAttributes.Members, delegate (string propertyValue)
			{
				List<MsGraphExpandedObject> jsonMembers =
					PropertyConverter.DeserializeJsonProp<List<MsGraphExpandedObject>>(propertyValue);
				foreach (MsGraphExpandedObject member in jsonMembers)
				{
					Guid objectId;
					// A member entry whose id is not a GUID is traced and skipped, and the rest of
					// the list is still added.
					if (!Guid.TryParse(member.ObjectId, out objectId))
					{
						converter.TraceWrongValue(MsGraphAttributes.Members, member.ObjectId);
						continue;
					}
					role.Members.Add(objectId);
				}
			});
			return role;
		}
	}
}
