/*
 * OData query option names, plus the property names and values used when building Microsoft Graph
 * user queries.
 */
namespace Ellavan.O365.Spa.GroupMembers.GroupMembership.Graph.Model
{
    public class QueryOptions
    {
        public static string Count = "$count";
        public static string Search = "$search";
        public static string Select = "$select";
        public static string Filter = "$filter";
        /// <summary>
        /// Goes between a property name and a value to form an equality filter clause. The spaces
        /// around eq are part of the string.
        /// </summary>
        public static string FilterSeparator = " eq ";
    }
    public static class QueryProperties
    {
        public static string UserType = "UserType";
        // Selected with UserType by 126's Graph request paths (Microsoft Graph's user properties).
        public static string Id = "Id";
        public static string AccountEnabled = "AccountEnabled";
    }
    public static class UserTypeValues
    {
        public static string Guest = "Guest";
    }
}
