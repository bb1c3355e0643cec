/*
 * Picks the IAddumper implementation that AddumperCallerSingleton will hold: the impersonating
 * wrapper or a plain ADDumperClass.
 */
using System.Diagnostics.CodeAnalysis;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.Common
{
    [ExcludeFromCodeCoverage]
    public class AddumperInitializator
    {
        public static void InitializeAddumperCallerSingleton(string userName, string password, bool windowsAuthentication, bool useImpersonation)
        {
            // The plain-text overload converts the password with ToSecureString and then defers to
            // the SecureString overload.
            var secureStringPassword = password.ToSecureString();
            InitializeAddumperCallerSingleton(userName, secureStringPassword, windowsAuthentication, useImpersonation);


        }
        public static void InitializeAddumperCallerSingleton(string userName, System.Security.SecureString password, bool windowsAuthentication, bool useImpersonation)
        {
            // When useImpersonation is false, userName, password and windowsAuthentication are not
            // used, and calls go straight to ADDumperClass.
            var res = useImpersonation ? (IAddumper)new AddumperImpersonated(userName, password, windowsAuthentication) : new ADDumperClass();

            AddumperCallerSingleton.Instance.Initialize(res);
        }

    }
}
