/*
 * Keeps directory object-class names as string constants and tests whether a stored object-type
 * string names one of them. A type string can hold several class names joined by ';'.
 * GetObjectType reduces it to the last entry, and IsOfType compares that entry with the wanted
 * class, ignoring case.
 */
using System;
using System.Linq;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
    public static class TypeManager
    {
        public const string GroupPolicyContainer = "groupPolicyContainer";
        public const string OrganizationalUnit = "organizationalUnit";
        public const string Domain = "domainDNS";
        public const string Group = "group";
        public const string Computer = "computer";
        public const string User = "user";
        public const string InetOrgPerson = "inetOrgPerson";
        public const string CrossRef = "crossRef";
        public const string ControlAccessRight = "controlAccessRight";
        public const string CrossRefContainer = "crossRefContainer";
        public const string Contact = "contact";
        public const string ForeignSecurityPrincipal = "foreignSecurityPrincipal";
        public const string MSDSManagedServiceAccount= "msDS-ManagedServiceAccount";

        public static string GetObjectType(string objectType)
        {
            ThrowHelper.ThrowIfNull(objectType, nameof(objectType));

            if (String.IsNullOrEmpty(objectType))
                return String.Empty;

            // For "top;person;user" this yields "user"; a string with no ';' is returned whole.
            return objectType.Split(';').Last();
        }
        
        public static bool IsOfType(this string objectType, string desiredType)
        {
            // Null or empty input is never of any type and returns false before it reaches
            // GetObjectType and its null check.
            if (String.IsNullOrEmpty(objectType))
                return false;

            return desiredType.EqualsCaseInsensitive(GetObjectType(objectType));
        }
    }
}
