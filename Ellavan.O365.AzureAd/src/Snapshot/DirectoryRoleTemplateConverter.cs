/*
 * Builds a DirectoryRoleTemplate from one stored line. It reads the required object id, then
 * display name and description with empty-string defaults.
 */
using System;
using System.Collections.Generic;
using Ellavan.AzureAd.Snapshot;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class DirectoryRoleTemplateConverter
    {
        public static DirectoryRoleTemplate Convert(string line)
        {
	        IDictionary<string, string> properties = StorageStringConvertor.ConvertFromStorageString(line);

	        Guid id;
	        // A line without a readable object id yields null, not a template with an empty id.
	        if (!PropertyConverter.TryGetId(properties, line, StorageStringConvertor.ObjectIdPropName, out id))
	        {
		        return null;
	        }

	        DirectoryRoleTemplate group = new DirectoryRoleTemplate {ObjectId = id};

	        PropertyConverter converter = new PropertyConverter(properties, id);
			group.DisplayName = converter.GetValue(MsGraphAttributes.DisplayName, String.Empty, true);
	        group.Description = converter.GetValue(MsGraphAttributes.Description, String.Empty, false);
	        
			return group;
		}
	}
}
