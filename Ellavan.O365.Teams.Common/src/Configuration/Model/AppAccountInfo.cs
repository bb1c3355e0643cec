/*
 * Holds an application ID and its secret, with the secret kept as a SecureString. Both setters are
 * internal, so only this assembly fills them.
 */
using System.Security;

namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class AppAccountInfo
    {
        private string _appID;
        private SecureString _appSecret;

        public string AppID
        {
            get { return _appID; }
            internal set { _appID = value; }
        }

        public SecureString AppSecret
        {
            get { return _appSecret; }
            internal set { _appSecret = value; }
        }
    }
}
