/*
 * Holds one mailbox's ID and owner details as a serializable data object.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Ellavan.NOMBA
{
    [Serializable()]
    public class Mailbox
    {
        /// <summary>
        /// The backing fields are hidden from the debugger so only the properties show; for
        /// XmlSerializer, Id and OwnerSid become child elements while OwnerUpn and
        /// ResolvedOwnerName become attributes of the mailbox element.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid _Id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _OwnerSid;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _OwnerUpn;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _ResolvedOwnerName;

        /// <summary>
        /// Mailbox ID.
        /// </summary>
        [XmlElement()]
        public Guid Id { get => _Id; set => _Id = value; }

        /// <summary>
        /// Mailbox owner's SID.
        /// </summary>
        [XmlElement()]
        public String OwnerSid { get => _OwnerSid; set => _OwnerSid = value; }

        /// <summary>
        /// Mailbox owner's UPN.
        /// </summary>
        [XmlAttribute()]
        public String OwnerUpn { get => _OwnerUpn; set => _OwnerUpn = value; }

        /// <summary>
        /// Mailbox owner's name.
        /// </summary>
        [XmlAttribute()]
        public String ResolvedOwnerName { get => _ResolvedOwnerName; set => _ResolvedOwnerName = value; }
    }
}
