/*
 * Immutable record of one trustee's rights read from a security descriptor: the SID, an Int32
 * rights mask, an object GUID, and owner, inherited and deny flags, all fixed once by the internal
 * constructor.
 */
using System;
using System.Security.Principal;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    public class Permission
    {
        private readonly Int32 _rights;
        private readonly SecurityIdentifier _sid;
        private readonly bool _owner;
        private readonly bool _inherited;
        private readonly Guid _guid;
        private readonly bool _deny;

        /// <summary>
        /// The flags default to false, so a call without them yields an allow record that is
        /// neither owner nor inherited.
        /// </summary>
        internal Permission(SecurityIdentifier sid, Int32 rights, Guid guid, bool isOwner = false, bool inherited = false, bool isDeny = false)
        {
            _sid = sid;
            _rights = rights;
            _owner = isOwner;
            _inherited = inherited;
            _guid = guid;
            _deny = isDeny;
        }

        public Int32 Rights { get { return _rights; } }

        public SecurityIdentifier Sid { get { return _sid; } }

        public bool Owner { get { return _owner; } }

        public bool Inherited { get { return _inherited; } }

        public Guid Guid { get { return _guid; } }

        public bool Deny { get { return _deny; } }
    }
}
