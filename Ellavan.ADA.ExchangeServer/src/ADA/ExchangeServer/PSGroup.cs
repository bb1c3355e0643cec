/*
 * Data-contract record of one Exchange group as read from PowerShell, filled by PSGroupParser and
 * serialized through its DataMember properties.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Ellavan.ADA.ExchangeServer
{
    [System.Runtime.Serialization.DataContract]
    public class PSGroup : PSExchangeObject
    {
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DisplayName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DistinguishedName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Sid { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string SamAccountName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string WindowsEmailAddress { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Held as a Guid value rather than as text like the other identifiers, so its text form is
        /// checked when the group is parsed.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid ExchangeObjectId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string GroupType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string RecipientType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string RecipientTypeDetails { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool IsDirSynced { get; set; }

        /// <summary>
        /// Both lists start out empty rather than null, so the parser can append with AddRange
        /// without creating them first, and a group with no managers or members serializes its
        /// lists as empty.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<string> ManagedBy { get; set; } = new List<string>();

        [System.Runtime.Serialization.DataMember]
        public List<string> Members { get; set; } = new List<string>();
    }
}
