/*
 * Builds relative Graph API request paths as strings, starting from the RelativePath of the user,
 * group, owner and member model objects. Every group-level path starts from GetGroup, which places
 * the group id under the groups path. Owner and member id paths then add a select list, the
 * members count path adds the count option as its own segment, and the guest count path adds a
 * userType filter.
 */
using System.IO;

using Ellavan.Common.AzureApi.GraphApi.Models;
using Ellavan.O365.Spa.GroupMembers.GroupMembership.Graph.Model;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;

namespace Ellavan.O365.Spa.Sit.Collect.GraphApi
{
    internal static class RequestPaths
    {
        #region Users

        public static string GetAllUsers()
        {
            return new UserObject().RelativePath;
        }

        #endregion


        #region Groups

        public static string GetAllGroups()
        {
            return new GroupObject().RelativePath;
        }

        public static string GetGroup(string groupId)
        {
            var groups = GetAllGroups();
            var @group = groupId;
            return Path.Combine(groups, @group);
        }

        #endregion

        #region Owners

        public static string GetOwnerIds(string groupId)
        {
            var @group = groupId;
            // The select option is concatenated onto the owners segment rather than passed to
            // Path.Combine, so the query stays attached to that segment; it requests only id,
            // userType and accountEnabled.
            return Path.Combine(GetGroup(@group), new OwnerObject().RelativePath + QueryOptions.FilterSeparator +
                                                  QueryOptions.Select + $"={QueryProperties.Id},{QueryProperties.UserType},{QueryProperties.AccountEnabled}");
        }

        #endregion

        #region Members

        public static string GetMembersCount(string groupId)
        {
            var @group = groupId;
            // Here the count option is a separate Path.Combine argument, so it becomes its own
            // segment after the members segment.
            return Path.Combine(GetGroup(@group), new MemberObject().RelativePath, QueryOptions.Count);
        }

        public static string GetMembersIds(string groupId)
        {
            var @group = groupId;
            return Path.Combine(GetGroup(@group), new MemberObject().RelativePath + QueryOptions.FilterSeparator +
                                                  QueryOptions.Select + $"={QueryProperties.Id},{QueryProperties.AccountEnabled},{QueryProperties.UserType}");
        }

        #endregion

        #region Users

        public static string GetAllUsersCount()
        {
            return Path.Combine(GetAllUsers(), QueryOptions.Count);
        }

        public static string GetGuestUsersCount()
        {

            // Builds the filter option, then the UserType property, "eq", and the guest value from
            // UserTypeValues in single quotes so it is compared as a string literal.
            var filter = QueryOptions.Filter + "=" + QueryProperties.UserType + " eq " + "'" + UserTypeValues.Guest + "'";
            // Joined with the filter separator instead of Path.Combine, so the filter follows the
            // users count path as a query rather than a path segment.
            return GetAllUsersCount() + QueryOptions.FilterSeparator + filter;
        }

        #endregion
    }
}
