/*
 * Carries the domain, user name and password of an account as settable properties; the password
 * stays a SecureString, which this class neither copies nor disposes.
 */
using System.Security;

namespace Ellavan.ADA.PreflightAudit
{
    internal class AccountInfo
    {
        private string _domainName;
        private string _userName;
        private SecureString _password;

        internal string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        internal string UserName {
            get { return _userName; }
            set { _userName = value; }
        }

        internal SecureString Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
