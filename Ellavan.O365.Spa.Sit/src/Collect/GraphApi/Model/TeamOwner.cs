/*
 * Maps a group owner from the optional JSON fields id and accountEnabled, and defines UserType,
 * which holds the Member and Guest strings for comparing against userType values.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.GraphApi.Model
{
    [DataContract]
    internal class TeamOwner
    {
        [DataMember(Name = "id", IsRequired = false)]
        public string Id { get; set; }

        [DataMember(Name = "accountEnabled", IsRequired = false)]
        public bool AccountEnabled { get; set; }
    }

    internal static class UserType
    {
        public static string Member = "Member";
        public static string Guest = "Guest";
    }

}
