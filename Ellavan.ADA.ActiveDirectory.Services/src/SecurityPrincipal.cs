/*
 * Serializable data for a directory principal, with User and Group declared as known types so
 * either can travel where a SecurityPrincipal is expected. The SID is kept both as a
 * non-serialized SecurityIdentifier and as its serialized string form, from which it is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    [Serializable]
    [KnownType(typeof(User))]
    [KnownType(typeof(Group))]
    public class SecurityPrincipal : Common.Services.ICloneable<SecurityPrincipal>
    {
        [NonSerialized]
        SecurityIdentifier sid;
        string _sidString;
        Guid guid;
        string name;
        string distinguishedName;
        string objectType;
        Dictionary<string, string> properties = new Dictionary<string, string>();

        public SecurityPrincipal() { }

        public SecurityIdentifier Sid
        {
            get
            {
                // After deserialization only the string survives, so the first read rebuilds the
                // SecurityIdentifier from it.
                if (sid == null && !string.IsNullOrEmpty(_sidString))
                {
                    sid = new SecurityIdentifier(_sidString);
                }

                return sid;
            }
            set
            {
                sid = value;

                if (value != null)
                {
                    _sidString = value.Value;
                }
            }
        }

        public Guid Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string DistinguishedName
        {
            get { return distinguishedName; }
            set { distinguishedName = value; }
        }

        public string ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        public Dictionary<string, string> Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        /// <summary>
        /// MemberwiseClone shares reference fields, so Properties is replaced with a new
        /// dictionary, empty if the source had none. Edits to the clone's properties then leave the
        /// original untouched, while the SID object is still shared.
        /// </summary>
        public virtual SecurityPrincipal Clone()
        {
            var ret = (SecurityPrincipal)MemberwiseClone();
            ret.Properties = Properties == null ?
                new Dictionary<string, string>() : new Dictionary<string, string>(Properties);

            return ret;
        }
    }
}
