/*
 * Classifies a Permissions flag value into read, write, delete, manage and admin categories, using
 * a configured map from AicRightsMappingSource to sets of indicator flags. Each check succeeds
 * when the value shares at least one bit with any indicator in its set. A category missing from
 * the map, or one with an empty set, gives false. One value can satisfy several categories at
 * once, since the checks are independent.
 */
using System.Collections.Generic;
using System.Linq;

using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Expert
{
	internal class AicPermissionsExpert
	{
		private readonly Dictionary<AicRightsMappingSource, HashSet<Permissions>> permissionsSourceDictionary;

		public AicPermissionsExpert(Dictionary<AicRightsMappingSource, HashSet<Permissions>> permissionsSource)
		{
			permissionsSourceDictionary = Throw.IfNullElseReturn(permissionsSource, nameof(permissionsSource));
		}

		public bool IsAicReadPermission(Permissions permissions)
		{
			if (!permissionsSourceDictionary.ContainsKey(AicRightsMappingSource.ReadPermissionIndicators))
			{
				return false;
			}
			// Example: if the read set holds flag A and the value is A combined with B, then A &
			// (A|B) is nonzero and this returns true; a value of 0 never matches.
			return permissionsSourceDictionary[AicRightsMappingSource.ReadPermissionIndicators].Any(pr => (permissions & pr) != 0);
		}

		public bool IsAicWritePermission(Permissions permissions)
		{
			if (!permissionsSourceDictionary.ContainsKey(AicRightsMappingSource.WritePermissionIndicators))
			{
				return false;
			}
			return permissionsSourceDictionary[AicRightsMappingSource.WritePermissionIndicators].Any(pr => (permissions & pr) != 0);
		}
		
		public bool IsAicDeletePermission(Permissions permissions)
		{
			if (!permissionsSourceDictionary.ContainsKey(AicRightsMappingSource.DeletePermissionIndicators))
			{
				return false;
			}
			return permissionsSourceDictionary[AicRightsMappingSource.DeletePermissionIndicators].Any(pr => (permissions & pr) != 0);
		}
		
		public bool IsAicManagePermission(Permissions permissions)
		{
			if (!permissionsSourceDictionary.ContainsKey(AicRightsMappingSource.ManagePermissionIndicators))
			{
				return false;
			}
			return permissionsSourceDictionary[AicRightsMappingSource.ManagePermissionIndicators].Any(pr => (permissions & pr) != 0);
		}
		
		public bool IsAicAdminPermission(Permissions permissions)
		{
			if (!permissionsSourceDictionary.ContainsKey(AicRightsMappingSource.GrantAdminPermissionIndicators))
			{
				return false;
			}
			// Uses the GrantAdminPermissionIndicators entry, so that key has to be configured for
			// admin to ever be true.
			return permissionsSourceDictionary[AicRightsMappingSource.GrantAdminPermissionIndicators].Any(pr => (permissions & pr) != 0);
		}
	}
}
