/*
 * Builds IImpersonator instances from an account name and password. SecureString overloads convert
 * the password to a string and forward to the string overloads. The bool-based path returns a
 * NetworkImpersonator when Windows authentication is requested with a non-empty name, and the
 * default impersonator otherwise. The logon-type path returns a plain Impersonator with a fixed
 * logon type. Both paths split the name into domain and user through identifyCredentials.
 */
using System.Security;
using Ellavan.Common.Services.Native;
using Ellavan.Common.Services.Security;
using System;
using System.Diagnostics;
using Ellavan.Common.Compression;

namespace Ellavan.Common.Services.Impersonation
{
    public class ImpersonationFactory
    {
        public static IImpersonator CreateImpersonator(string userName, SecureString password, bool windowsAuthentication = true)
        {
	        return CreateImpersonator(userName, password.SecureStringToString(), windowsAuthentication);
        }

		/// <summary>
		/// Logs on with NEW_CREDENTIALS and goes straight to an Impersonator, without the
		/// interactive attempt that NetworkImpersonator makes first.
		/// </summary>
		public static IImpersonator CreateNetworkImpersonator(string userName, SecureString password)
		{
			return CreateImpersonator(userName, password, NativeApi.LogonType.LOGON32_LOGON_NEW_CREDENTIALS);
		}

	    public static IImpersonator CreateSqlImpersonator(string userName, SecureString password, bool windowsAuthentication = true)
	    {
	        return CreateSqlImpersonator(userName, password.SecureStringToString(), windowsAuthentication);
	    }

	    public static IImpersonator CreateSqlImpersonator(string userName, string password, bool windowsAuthentication = true)
	    {
		    // Credentials recognised as a service account take the SERVICE logon type; all others
		    // follow the windowsAuthentication rule.
		    if (AccountHelper.IsServiceAccountCred(userName, password))
		    {
			    return CreateImpersonator(userName, password, NativeApi.LogonType.LOGON32_LOGON_SERVICE);
		    }

		    return CreateImpersonator(userName, password, windowsAuthentication);
	    }

	    public static IImpersonator CreateImpersonator(string userName, string password, bool windowsAuthentication = true)
        {
            IImpersonator impersonator = null;
            // Null or empty names skip identifyCredentials here, so only the logon-type overloads
            // can reach Trim with a null name, which throws NullReferenceException.
            if (windowsAuthentication && !String.IsNullOrEmpty(userName))
            {
                Trace.TraceInformation("user name is not empty, so use Windows authentication. User name: " + userName);
                string usernameToLogin, domainToLogin;
	            identifyCredentials(userName, out usernameToLogin, out domainToLogin);
                impersonator = new NetworkImpersonator(domainToLogin, usernameToLogin, password);
            }
            else
            {
                Trace.TraceInformation("user name is empty, so use default impersonator.");
                impersonator = Impersonator.Default;
            }

            return impersonator;
        }

	    private static IImpersonator CreateImpersonator(string userName, SecureString password, NativeApi.LogonType logonType)
	    {
		    return CreateImpersonator(userName, password.SecureStringToString(), logonType);
	    }

	    private static IImpersonator CreateImpersonator(string userName, string password, NativeApi.LogonType logonType)
	    {
		    string usernameToLogin, domainToLogin;
		    identifyCredentials(userName, out usernameToLogin, out domainToLogin);
		    return new Impersonator(domainToLogin, usernameToLogin, password, logonType);
	    }

	    private static void identifyCredentials(string accountName, out string usernameToLogin, out string domainToLogin)
	    {
		    // The format is detected on the trimmed name, but Account parses the name as given; an
		    // Unknown format throws an ArgumentException with no message.
		    AccountFormat accountFormat = Account.IdentifyAccountFormat(accountName.Trim());
		    if (accountFormat == AccountFormat.Unknown)
			    throw new ArgumentException();

		    Account account = new Account(accountName);
		    domainToLogin = account.Domain;
		    // For a user principal name, the whole account string is the login name, while the
		    // domain is still taken from Account.Domain.
		    usernameToLogin = accountFormat == AccountFormat.UserPrincipleName ? accountName : account.UserName;
	    }
    }
}
