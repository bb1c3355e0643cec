/*
 * Maps a group member returned by the Graph API from JSON fields id, userType and accountEnabled;
 * none is required, so an absent accountEnabled reads as false.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.GraphApi.Model
{
    [DataContract]
    internal class TeamMember
    {
        [DataMember(Name = "id", IsRequired = false)]
        public string Id { get; set; }

        [DataMember(Name = "userType", IsRequired = false)]
        public string UserType { get; set; }

        [DataMember(Name = "accountEnabled", IsRequired = false)]
        public bool AccountEnabled { get; set; }
    }

    

}
