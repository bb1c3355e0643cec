// Part of sessioninterfaces, missing from the tree and written from its caller (158 SecuredAccount):
// the older form of a stored password, read back once and then protected again by the caller.
using System;
using System.Security.Cryptography;
using System.Text;

namespace sessioninterfaces
{
    public static class EllaVanEncription
    {
        /// <summary>The password protected for the machine (DPAPI) and written as Base64.</summary>
        public static string Decrypt(string value)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>The password protected for the machine (DPAPI) and written as Base64: what Decrypt reads.</summary>
        public static string Encrypt(string value)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? string.Empty), null, DataProtectionScope.LocalMachine));
        }
    }
}
