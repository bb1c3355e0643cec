/*
 * Carries one available sharing link as a data contract, with its kind, expiry, flags, the ids of
 * its creator, group and role definition, and its invitees. Each property is marked DataMember, so
 * all of them take part in serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    [DataContract]
    public class AvailableLink
    {
        [DataMember]
        public int LinkKind { get; set; }

        [DataMember]
        public DateTime? ExpirationDateTime { get; set; }

        [DataMember]
        public DateTime? ExpirationModifiedDate { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public long CreatedById { get; set; }

        [DataMember]
        public long GroupId { get; set; }

        [DataMember]
        public long RoleDefinitionId { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public bool HasLinkClaim { get; set; }

        [DataMember]
        public long? LinkClaimId { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Nothing in this class sets this list, so it stays null until it is assigned or filled by
        /// deserialization.
        /// </summary>
        [DataMember]
        public List<Invitee> Invitees { get; set; }

    }
}
