/*
 * Extension methods convert between string and SecureString through ToSecureString and
 * ToUnsafeString. They compare two SecureString values by turning both into plain strings and
 * applying the chosen StringComparison.
 */
using System;
using System.Security;

namespace Ellavan.Common.Services.Security
{
    public static class SecureStringServices
    {
        public static SecureString StringToSecureString(this string value)
        {
            return value.ToSecureString();
        }

        public static string SecureStringToString(this SecureString value)
        {
            return value.ToUnsafeString();
        }

        public static bool SecureStringEqual(this SecureString secureString1, SecureString secureString2, StringComparison stringComparison)
        {
            // Both arguments must be non-null, and a null argument throws rather than counting as
            // unequal.
            if (secureString1 == null)
                throw new ArgumentNullException("secureString1");
            if (secureString2 == null)
                throw new ArgumentNullException("secureString2");
            // A length mismatch returns false before either value is converted to a plain string.
            if (secureString1.Length != secureString2.Length)
                return false;
            var s1 = SecureStringToString(secureString1);
            var s2 = SecureStringToString(secureString2);
            return s1.Equals(s2, stringComparison);
        }

        public static bool SecureStringEqual(this SecureString secureString1, SecureString secureString2)
        {
            // Without an explicit comparison, matching is ordinal and case-sensitive.
            return SecureStringEqual(secureString1, secureString2, StringComparison.Ordinal);
        }
    }
}
