// Written from its caller (119 CloudConnection: password.GetString()): the plain text of a secure
// string, for the token request body that needs it.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ellavan.Spa.Common
{
    public static partial class SecureStringExtensions
    {
        public static string GetString(this SecureString value)
        {
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }
    }
}
