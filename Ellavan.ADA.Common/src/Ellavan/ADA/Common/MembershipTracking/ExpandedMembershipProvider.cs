/*
 * Builds a fully expanded membership tree for a directory object found by SID, recursing into
 * every nested group and resolving each member's type through a GUID-keyed property store. Two
 * caches persist across calls: expanded groups keyed by SID and non-group principals keyed by
 * GUID. A group or principal met again is therefore reused as the same object instead of being
 * rebuilt. A breadcrumb set of group GUIDs, created once per top-level call, stops recursion into
 * a group already expanded in that call. Members with no stored properties or no object type are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Data;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class ExpandedMembershipProvider : MembershipProvider, IDisposable
    {
        private readonly IObjectPropertiesReadOnlyStorage<SecurityIdentifier> _storage;
        private readonly PrimaryGroupProvider _provider;
        private readonly IObjectPropertiesReadOnlyStorage<Guid> _objectGuidStorage;

        /// <summary>
        /// Holds expanded groups keyed by SID, filled for the top-level group and for each nested
        /// group built by recursion.
        /// </summary>
        private LruCache<SecurityIdentifier, Group> _objectsCache =
            new LruCache<SecurityIdentifier, Group>(20000000);

        private LruCache<Guid, SecurityPrincipal> _principalsCache = new LruCache<Guid, SecurityPrincipal>();

        public ExpandedMembershipProvider(IObjectPropertiesReadOnlyStorage<SecurityIdentifier> storage,
            IObjectPropertiesReadOnlyStorage<Guid> objectGuidStorage, PrimaryGroupProvider provider)
        {
            _storage = storage;
            _objectGuidStorage = objectGuidStorage;
            _provider = provider;
        }

        public override Group GetMembership(SecurityIdentifier objectSID)
        {
            TraceHelper.TraceVerbose($"Get membership [{objectSID}]", objectSID);
            // A cached tree is returned as is, without reading storage.
            var membership = _objectsCache.Get(objectSID);

            if (membership == null)
            {
                var propertiesContexts = _storage.GetObjectProperties(objectSID);
                var allowedGroups = new HashSet<Guid>();

                if (propertiesContexts != null)
                {
                    if (propertiesContexts.Any())
                    {
                        // Only the first property set is expanded; a SID with none returns null
                        // and nothing is cached.
                        membership = GetMembership(propertiesContexts.First(), allowedGroups);

                        if (_objectsCache.Get(objectSID) == null) _objectsCache.Add(membership.Sid, membership);
                    }
                }
            }

            return membership;
        }

        private Group GetMembership(IObjectPropertiesContext props, ICollection<Guid> allowedGroupsBreadcrumbs)
        {
            SecurityPrincipal principal;
            var group = CreateGroup(props);

            _provider.SetPrimaryGroupPrincipals(group);
            // The mark is added before members are read, so a member leading back here is skipped.
            // Example: A contains B and B contains A; expanding A marks A, recursion into B marks
            // B, and B's member A is a cache miss, a group and already marked, so B gets no A.
            allowedGroupsBreadcrumbs.Add(group.Guid);

            var collMembers = MemberExtendedParser.ParseSecurityPrincipals(props.GetPropertyValue(PropertyNames.Members));
            foreach (var secPrincipal in collMembers)
            {
                // Groups are looked up by SID and non-groups by GUID, matching the key each cache
                // is filled with.
                principal = _objectsCache.Get(secPrincipal.Sid);

                if (principal == null)
                     principal = _principalsCache.Get(secPrincipal.Guid);

                if (principal != null)
                {
                    group.Members.Add(principal);
                    continue;
                }
                
                var principalPropsAll = _objectGuidStorage.GetObjectProperties(secPrincipal.Guid);
                var principalPropsContext = principalPropsAll?.FirstOrDefault();

                // Members missing from storage or lacking a type are dropped from the result.
                if (principalPropsContext == null) continue;

                var type = principalPropsContext.GetPropertyValue(PropertyNames.ObjectType);
                if (string.IsNullOrEmpty(type)) continue;

                if (TypeManager.GetObjectType(type).EqualsOrdinalIgnoreCase(ObjectType.Group))
                {
                    // A group already marked in this call is neither expanded again nor added as a
                    // member.
                    if (!allowedGroupsBreadcrumbs.Contains(principalPropsContext.ObjectId))
                    {
                        var grp = GetMembership(principalPropsContext, allowedGroupsBreadcrumbs);
                        if (_objectsCache.Get(secPrincipal.Sid) == null) _objectsCache.Add(secPrincipal.Sid, grp);

                        group.Members.Add(grp);
                    }
                }
                else
                {
                    principal = FillPrincipalFromContext(principalPropsContext, secPrincipal.Sid);
                    group.Members.Add(principal);
                    // Only non-group principals go into the GUID cache; groups are cached by SID
                    // after their recursion returns.
                    _principalsCache.Add(secPrincipal.Guid, principal);
                }
            }

            return group;
        }

        private static SecurityPrincipal FillPrincipalFromContext(IObjectPropertiesContext context, SecurityIdentifier sid)
        {
            SecurityPrincipal securityPrincipal = null;
            var objectType = context.GetPropertyValue(PropertyNames.ObjectType);
            if (!string.IsNullOrEmpty(objectType))
            {
                objectType = TypeManager.GetObjectType(objectType);
                if (objectType.EqualsOrdinalIgnoreCase(ObjectType.Group))
                {
                    securityPrincipal = new Group
                    {
                        Sid = sid,
                        Guid = context.ObjectId,
                        ObjectType = objectType,
                        Name = context.GetPropertyValue(PropertyNames.Name)
                    };
                }
                else
                {
                    securityPrincipal = new SecurityPrincipal
                    {
                        Sid = sid,
                        Guid = context.ObjectId,
                        ObjectType = objectType,
                        Name = context.GetPropertyValue(PropertyNames.Name)
                    };
                }
            }

            return securityPrincipal;
        }

        #region IDisposable

        public void Dispose()
        {
            _objectsCache = null;
        }

        #endregion
    }
}
