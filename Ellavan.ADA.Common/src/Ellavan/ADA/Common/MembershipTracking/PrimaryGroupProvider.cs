/*
 * Builds a group from a snapshot entry looked up by SID and adds to its members the objects whose
 * primary group is that group. The key into the primary-group storage is the number after the last
 * hyphen of the group's SID. Each object found there becomes a user marked with the group's GUID.
 * CreateGroup and CreateUser come from the MembershipProvider base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Snapshot;
using System.Security.Principal;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public class PrimaryGroupProvider : MembershipProvider
	{
        protected readonly IObjectPropertiesReadOnlyStorage<int> primaryStorage;
        protected readonly IObjectPropertiesReadOnlyStorage<SecurityIdentifier> sidStorage;

        public PrimaryGroupProvider(IObjectPropertiesReadOnlyStorage<SecurityIdentifier> sidStorage, IObjectPropertiesReadOnlyStorage<int> primaryStorage)
        {
            this.sidStorage = sidStorage;
            this.primaryStorage = primaryStorage;
        }

        public override Group GetMembership(SecurityIdentifier sid)
        {
            // Only the first entry for the SID is used; with none, null is returned and no members
            // are looked up.
            IObjectPropertiesContext fOContext = sidStorage.GetObjectProperties(sid).FirstOrDefault();
            if (fOContext == null)
            {
                return null;
            }
            var group = CreateGroup(fOContext);
            SetPrimaryGroupPrincipals(group);
            return group;
        }

		protected static int GetPrimaryGroupToken(string value)
		{
			// "S-1-5-21-1-2-3-513" gives 513. Without a hyphen the index is -1, so the whole
			// string is parsed. Non-numeric text makes Convert.ToInt32 throw.
			int startIndex = value.LastIndexOf("-", StringComparison.OrdinalIgnoreCase);
			return Convert.ToInt32(value.Substring(startIndex + 1));
		}

        public virtual void SetPrimaryGroupPrincipals(Group group)
        {
            int primaryGuid = GetPrimaryGroupToken(group.Sid.Value);
            IEnumerable<IObjectPropertiesContext> OContexts = primaryStorage.GetObjectProperties(primaryGuid);
            foreach (IObjectPropertiesContext fOContext in OContexts)
            {
                var user = CreateUser(fOContext);
                // Each member records the group's GUID as its primary group before it is added.
                user.PrimaryGroup = group.Guid;
                group.Members.Add(user);
            }
        }
	}
}
