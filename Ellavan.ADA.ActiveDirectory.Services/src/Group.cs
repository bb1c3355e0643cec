/*
 * A serializable security principal that also carries its members, with cloning that copies the
 * principal's identity fields.
 */
namespace Ellavan.ADA.ActiveDirectory.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    [Serializable]
    public class Group : SecurityPrincipal
    {
        /// <summary>
        /// The type name a security group carries (RecipientTypeDetails of a group principal).
        /// </summary>
        public const string GroupType = "Group";

        /// <summary>
        /// The setter accepts null; CloneGroup then gives the clone an empty collection.
        /// </summary>
        Collection<SecurityPrincipal> _members = new Collection<SecurityPrincipal>();
        public Collection<SecurityPrincipal> Members
        {
            get
            {
                return _members;
            }
            set
            {
                _members = value;
            }
        }

        public override SecurityPrincipal Clone()
        {
            return CloneGroup();
        }

        public Group CloneGroup()
        {
            var cloned = new Group();
            cloned.Guid = Guid;
            cloned.ObjectType = ObjectType;
            cloned.Name = Name;
            cloned.DistinguishedName = DistinguishedName;
            cloned.Sid = Sid;
            // Properties gets a fresh dictionary with the same entries. Members is passed to the
            // Collection<T> constructor, which wraps the given list rather than copying it, so
            // both groups see the same member list.
            cloned.Properties = Properties != null ? new Dictionary<string, string>(Properties) : new Dictionary<string, string>();
            cloned.Members = Members != null ? new Collection<SecurityPrincipal>(Members) : new Collection<SecurityPrincipal>();
            return cloned;
        }
    } // end of Ellavan.ADA.ActiveDirectory.Services
}
