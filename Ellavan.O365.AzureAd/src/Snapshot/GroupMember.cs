/*
 * A serializable member entry that adds a memberType value, written as "memberType", to the
 * inherited Azure AD object fields.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.AzureAd.Snapshot
{
    [DataContract]
    public class GroupMember : AzureAdObject
    {

        private ObjectType memberType;

        [DataMember(Name = "memberType")]
        public ObjectType MemberType
        {
            get
            {
                return this.memberType;
            }

            set
            {
                this.memberType = value;
            }
        }
    }
}
