/*
 * Decides whether a name and password form a service-account credential. The SecureString overload
 * turns the password into a plain string and hands off to the string overload, which checks the
 * name first and only then the password.
 */
using System;
using System.Security;

using Ellavan.Common.Services.Security;

namespace Ellavan.Common.Services
{
    public static class AccountHelper
    {
        public static bool IsServiceAccountCred(string accountName, SecureString password)
        {
            if (accountName == null || password == null)
                throw new ArgumentNullException(StringLookup.GetString(-1813146358));

            return IsServiceAccountCred(accountName, SecureStringServices.SecureStringToString(password));
        }

        public static bool IsServiceAccountCred(string accountName, string password)
        {
            if (accountName == null || password == null)
                throw new ArgumentNullException(StringLookup.GetString(-1813146367));

            if (IsLocalSystem(accountName))
                return password == StringLookup.GetString(-1813146348);

            // Any name that fails the suffix-or-substring test is rejected, whatever the password.
            return false;
        }

        private static bool IsLocalSystem(string a)
        {
            return a.EndsWith(StringLookup.GetString(-1813146299)) || a.Contains(StringLookup.GetString(-1813146275));
        }
    }
}
