// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (163): value
// unescaping for snapshot text and the plain text of a SecureString.
using System;
using System.Runtime.InteropServices;
using System.Security;
using Ellavan.Common.Services.IO;

namespace Ellavan.Vma.Common
{
    public static class Utils
    {
        /// <summary>A snapshot value with its escapes undone (054's StringEscaper); null stays null.</summary>
        public static string UnescapeValue(string value)
        {
            return value == null ? null : StringEscaper.UnescapeString(value);
        }

        /// <summary>The plain text of a SecureString; null gives null.</summary>
        public static string Convert(SecureString value)
        {
            if (value == null)
                return null;
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
