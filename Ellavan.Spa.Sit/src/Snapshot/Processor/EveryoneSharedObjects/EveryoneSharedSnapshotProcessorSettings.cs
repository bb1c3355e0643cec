/*
 * Supplies the predicates used by the everyone-shared processing. They decide which permission
 * masks grant list item access, which objects count (list items and list item files), and whether
 * a principal's SID is the everyone or authenticated-users SID. Each predicate is exposed as a
 * delegate over a private static method, and a nested helper strips permissions whose
 * prerequisites are absent before the access check.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    class EveryoneSharedSnapshotProcessorSettings
    {
        /// <summary>
        /// Both SIDs are matched with string.CompareTo, which compares using the current culture. A
        /// principal whose Sid is null makes the call throw NullReferenceException.
        /// </summary>
        private static readonly string EveryoneSid = o.ge(-843015561);
        private static readonly string AuthUsersSid = o.ge(-843015575);

        private static readonly Permission Access = Permission.ViewFormPages
                                                    | Permission.Open
                                                    | Permission.BrowseUserInfo
                                                    | Permission.UseClientIntegration
                                                    | Permission.UseRemoteAPIs;

        public Func<Permission, bool> IsAccessAllowedFunc => IsAccessAllowed;

        public Func<Snapshot.Entity.SiteCollection.SPObject, bool> IsDesiredObjectFunc => IsDesiredObject;

        public Func<Principal, bool> IsPrincipalEveryoneFunc => IsPrincipalEveryone;

        public Func<Principal, bool> IsPrincipalAuthUsers => IsPrincipalAuthenticatedUsers;

        /// <summary>
        /// Each read returns a new empty list, so anything a caller adds is not kept for the next
        /// read.
        /// </summary>
        public ICollection<Func<Principal, bool>> DesiredPrincipalsFunc => CreateDesiredPrincipals();

        private static ICollection<Func<Principal, bool>> CreateDesiredPrincipals()
        {
            return new List<Func<Principal, bool>>();
        }

        /// <summary>
        /// Returns true only when ViewListItems survives GetEligiblePermissions, which requires
        /// Open, ViewPages and ViewListItems all to be present. For example, ViewPages |
        /// ViewListItems without Open yields false.
        /// </summary>
        private static bool IsAccessAllowed(Permission permissions)
        {
            return (PermissionHelper.GetEligiblePermissions(permissions) & Permission.ViewListItems) != 0;
        }

        private static bool IsDesiredObject(Snapshot.Entity.SiteCollection.SPObject listItem)
        {
            if (listItem.Type == ObjectType.ListItem)
            {
                return true;
            }

            return listItem.Type == ObjectType.ListItemFile;
        }

        private static bool IsPrincipalEveryone(Principal principal)
        {
            return principal.Sid.CompareTo(EveryoneSid) == 0;
        }

        private static bool IsPrincipalAuthenticatedUsers(Principal principal)
        {
            return principal.Sid.CompareTo(AuthUsersSid) == 0;
        }

        private static class PermissionHelper
        {
            private static readonly Permission ViewListItemsRequired = Permission.ViewListItems;

            private static readonly Permission ViewPagesRequired = Permission.ViewPages | ViewListItemsRequired;

            private static readonly Permission OpenRequired =
                Permission.Open | ViewPagesRequired;

            private static IDictionary<Permission, Permission> RequiredPermissions = new Dictionary<Permission, Permission>()
            {
                {Permission.Open, OpenRequired},
                {Permission.ViewPages, ViewPagesRequired},
                {Permission.ViewListItems, ViewListItemsRequired}
            };

            /// <summary>
            /// Each absent required right is cleared together with the rights that depend on it. A
            /// missing Open clears Open, ViewPages and ViewListItems; a missing ViewPages clears
            /// ViewPages and ViewListItems. Since this only removes bits, the result does not
            /// depend on the order in which the dictionary is enumerated.
            /// </summary>
            public static Permission GetEligiblePermissions(Permission permissions)
            {
                var eligiblePermissions = permissions;
                foreach (var fullPermission in RequiredPermissions)
                {
                    if (!HasPermission(eligiblePermissions, fullPermission.Key))
                    {
                        eligiblePermissions &= ~fullPermission.Value;
                    }
                }

                return eligiblePermissions;
            }

            private static bool HasPermission(Permission permissions, Permission permission)
            {
                return (permissions & permission) == permission;
            }
        }
    }
}
