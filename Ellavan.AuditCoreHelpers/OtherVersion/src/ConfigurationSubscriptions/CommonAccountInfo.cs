/*
 * Holds a common account name and password that are set only by the constructor and exposed
 * read-only.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class CommonAccountInfo
    {
        string _accountName;
        System.Security.SecureString _accountPassword;
        /// <summary>
        /// The SecureString reference is kept as given, so this object shares the same instance
        /// with the caller.
        /// </summary>
        public CommonAccountInfo(System.Security.SecureString accountPassword, string accountName)
        {
            SetAccountPassword(accountPassword);
            SetAccountName(accountName);
        }
        public string AccountName
        {
           get{return _accountName;}
        }
        private void SetAccountName(string name)
        {
            _accountName = name;
        }

        public System.Security.SecureString AccountPassword
        {
           get{return _accountPassword;}
        }

        private void SetAccountPassword(System.Security.SecureString password)
        {
            _accountPassword = password;
        }
    }
}
