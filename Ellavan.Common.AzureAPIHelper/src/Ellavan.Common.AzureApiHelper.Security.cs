using System;
using System.Security;

namespace Ellavan.Common.AzureApiHelper
{

    public static partial class SecureStringServices
    {
        /// <summary>
        /// Convert string to SecureString
        /// </summary>
        public static SecureString StringToSecureString(string value)
        {
            var secureString = new SecureString();
            foreach (var c in value.ToCharArray())
                secureString.AppendChar(c);
            return secureString;
        }

        /// <summary>
        /// Check equals SecureString values
        /// </summary>
        public static bool SecureStringEqual(this SecureString secureString1, SecureString secureString2)
        {
            return SecureStringEqual(secureString1, secureString2, StringComparison.Ordinal);
        }

        /// <summary>
        /// Check equals SecureString values.
        /// </summary>
        /// <param name="secureString1"></param>
        /// <param name="secureString2"></param>
        /// <param name="stringComparison">A value that specifies the rules to use in the comparison.</param>
        public static bool SecureStringEqual(this SecureString secureString1, SecureString secureString2, StringComparison stringComparison)
        {
            if (secureString1 == null) throw new ArgumentNullException("secureString1");
            if (secureString2 == null) throw new ArgumentNullException("secureString2");

            if (secureString1.Length != secureString2.Length) return false;

            var value1 = SecureStringToString(secureString1);
            var value2 = SecureStringToString(secureString2);

            return value1.Equals(value2, stringComparison);
        }
    }
}
