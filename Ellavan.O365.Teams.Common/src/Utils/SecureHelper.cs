/*
 * Converts between plain strings and SecureString, copying characters in one at a time and reading
 * them back through an unmanaged Unicode buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ellavan.O365.Teams.Common.Utils
{
    public static class SecureHelper
    {
        public static SecureString ConvertToSecureString(string text)
        {
            // Null or empty text yields null, not an empty SecureString.
            if (String.IsNullOrEmpty(text))
            {
                return null;
            }

            var secureString = new SecureString();

            foreach (var currentChar in text)
            {
                secureString.AppendChar(currentChar);
            }

            return secureString;
        }

        /// <summary>
        /// Convert system.security.securestring to string
        /// </summary>
        public static string ConvertToPlainText(SecureString secureString)
        {
            string plainText;
            if (secureString == null)
            {
                return null;
            }

            var ptr = IntPtr.Zero;
            try
            {
                // The copy lives in unmanaged memory, which finally zeroes and frees even if
                // reading it into a managed string throws. The returned string itself stays in
                // managed memory.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                plainText = Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }

            return plainText;
        }
    }
}
