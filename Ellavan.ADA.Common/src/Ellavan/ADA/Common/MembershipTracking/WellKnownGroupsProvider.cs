/*
 * Looks up the Everyone and Authenticated Users groups in a snapshot's SID storage during
 * construction and exposes whichever are found. For each SID, the first matching entry becomes a
 * Group with a SID rebuilt from the stored bytes, the entry's GUID, a type taken from its object
 * class, and its common name. Groups missing from the snapshot are left out, so the list holds
 * zero, one or two entries. GetGroups returns that same list each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Snapshot;
using System.Security.Principal;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class WellKnownGroupsProvider
    {
        private readonly IObjectPropertiesReadOnlyStorage<SecurityIdentifier> securityIdentifierStorage;
        private List<Group> groups;

        public WellKnownGroupsProvider(IObjectPropertiesReadOnlyStorage<SecurityIdentifier> storage)
        {
            securityIdentifierStorage = storage;
            FillWithWellKnownGroups();
        }

        public IEnumerable<Group> GetGroups()
        {
            return groups;
        }

        private void FillWithWellKnownGroups()
        {
            // The guard keeps the list from being rebuilt; the constructor is its only caller.
            if (groups != null)
            {
                return;
            }

            groups = new List<Group>();

            // These well-known SID types are not domain-relative, so null is accepted as the
            // domain SID.
            Group everyoneGroup = GetGroup(new SecurityIdentifier(WellKnownSidType.WorldSid, null));
            if (everyoneGroup != null)
            {
                groups.Add(everyoneGroup);
            }

            Group authGroup = GetGroup(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));
            if (authGroup != null)
            {
                groups.Add(authGroup);
            }
        }

        private Group GetGroup(SecurityIdentifier sid)
        {
            // A null result and an empty result from storage are both treated as not found.
            var snapshotContext = securityIdentifierStorage.GetObjectProperties(sid)?.FirstOrDefault();
            if (snapshotContext == null)
            {
                return null;
            }

            var objClass = snapshotContext.GetPropertyValue(DataFieldNames.ObjectClass);
            var objSid = snapshotContext.GetPropertyValue(DataFieldNames.Sid);
            // The SID comes from the stored property bytes at offset 0, not from the lookup SID.
            // An empty object class leaves ObjectType empty instead of calling TypeManager.
            var group = new Group
            {
                Sid = new SecurityIdentifier(objSid.GetSnapshotSidBytes(), 0),
                Guid = snapshotContext.ObjectId,
                ObjectType = !string.IsNullOrEmpty(objClass) ? TypeManager.GetObjectType(objClass) : string.Empty,
                Name = snapshotContext.GetPropertyValue(DataFieldNames.ObjectCommonName)
            };
            return group;
        }
    }
}
