/*
 * Holds one process-wide IImpersonator in a static field. Either Initialize overload sets it, and
 * Instance reads it, returning null until one of them has run.
 */
using Ellavan.Common.Services.Native;
using S=Ellavan.Common.Services.Security.SecureStringServices;
using System.Security;

namespace Ellavan.Common.Services.Impersonation
{
    public class ImpersonatorSingleton
    {
        public static IImpersonator Instance
        {
            get
            {
                return _impersonator;
            }
        }

        public static void Initialize()
        {
            _impersonator = Impersonator.Default;
        }

        public static void Initialize(string userName, SecureString password)
        {
            var account = new Account(userName);
            // Always uses NEW_CREDENTIALS and passes a user principal name whole, otherwise
            // Account's user part, with no check for an unknown format.
            _impersonator = new Impersonator(account.Domain,
                (Account.IdentifyAccountFormat(userName.Trim()) == AccountFormat.UserPrincipleName) ? userName : account.UserName,
                S.SecureStringToString(password), NativeApi.LogonType.LOGON32_LOGON_NEW_CREDENTIALS);
        }

        private static IImpersonator _impersonator;
    }
}
