using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ellavan.Common.Services.Security
{
    public static class SecureStringExtensions
    {
        public static SecureString ToSecureString(this string value)
        {
            return SecureStringConverter.ToSecureString(value);
        }

        /// <summary>
        /// The plain text of the secure string; null for null.
        /// </summary>
        public static string ToUnsafeString(this SecureString value)
        {
            if (value == null)
                return null;
            IntPtr bstr = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }
    }
}
