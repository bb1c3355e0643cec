/*
 * Holds a user name and password read from configuration. The password is kept as a SecureString,
 * and only this assembly can set either value.
 */
using System.Security;

namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class AccountInfo
    {
        private string _userName;
        private SecureString _password;

        public string UserName
        {
            get { return _userName; }
            internal set { _userName = value; }
        }

        public SecureString Password
        {
            get { return _password; }
            internal set { _password = value; }
        }
    }
}
