/*
 * Corrects directory role display names against their templates. Templates are processed first,
 * filling a map from template id to display name. A role whose template id is in that map then
 * takes the template's name. Roles processed before their templates are left unchanged.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.O365.AzureAd.Snapshot
{
    class RoleVerifyProcessor : IProcessor<IGraphDirectoryRole>, IProcessor<IGraphDirectoryRoleTemplate>
    {
        Dictionary<Guid, string> rolesDict = new Dictionary<Guid, string>();
        public bool Process(IGraphDirectoryRoleTemplate role)
        {
            if (Guid.TryParse(role.ObjectId, out var roleTemplateId))
            {
                // Template ids that fail to parse are ignored, and for a duplicate id the first
                // name is kept.
                if (!rolesDict.ContainsKey(roleTemplateId))
                    rolesDict.Add(roleTemplateId, role.DisplayName);
            }

            return true;
        }

        public bool Process(IGraphDirectoryRole role)
        {
			if (Guid.TryParse(role.roleTemplateId, out Guid roleTemplateId))
			{
				if (rolesDict.TryGetValue(roleTemplateId, out string roleName))
				{
					// Names that differ only in letter case are left as they are.
					if (!string.Equals(role.displayName, roleName, StringComparison.OrdinalIgnoreCase))
						role.displayName = roleName;
				}
			}

			return true;
        }
    }
}
