/*
 * Holds one LDAP attribute's name, value, property type and a Queried flag. Name and value default
 * to empty strings, the type to None and Queried to false.
 */
using System;

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    public class LDAPAttribute
    {
        public string Name = string.Empty;
        public string Value = string.Empty;
        public LDAPPropertyTypes Type = LDAPPropertyTypes.None;
        public bool Queried = false;

        public LDAPAttribute()
        {
        }

        public LDAPAttribute(string Name)
        {
            this.Name = Name;
        }

        public LDAPAttribute(string Name, LDAPPropertyTypes Type)
        {
            this.Name = Name;
            this.Type = Type;
        }
    }
}
