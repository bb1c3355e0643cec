/*
 * Data contract for one invitee of an available link. It records a numeric type, an optional PId,
 * an email, and an optional InvitedBy id.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    [DataContract]
    public class Invitee
    {
        [DataMember]
        public int Type { get; set; }
        [DataMember]
        public long? PId { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public long? InvitedBy { get; set; }

    }
}
