/*
 * Describes a group's membership for serialization: display name, group type and member entries,
 * each written under the camel-case name given in its DataMember attribute.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class GroupMembership : AzureAdObject
    {
        private string displayName;

        private GroupType groupType;

        /// <summary>
        /// Starts empty so members can be added right away; the setter accepts any list, null
        /// included.
        /// </summary>
        private System.Collections.Generic.List<GroupMember> members = new List<GroupMember>();

        public GroupMembership()
        {
        }

        /// <summary>
        /// GroupMembershipCreator copies this value and ObjectId from the source Group.
        /// </summary>
        [DataMember(Name = "displayName")]
        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        [DataMember(Name = "groupType")]
        public GroupType GroupType
        {
            get
            {
                return this.groupType;
            }

            set
            {
                this.groupType = value;
            }
        }

        [DataMember(Name = "members")]
        public System.Collections.Generic.List<GroupMember> Members
        {
            get
            {
                return this.members;
            }

            set
            {
                this.members = value;
            }
        }
    }
}
