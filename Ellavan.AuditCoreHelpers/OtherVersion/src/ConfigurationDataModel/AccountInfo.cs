/*
 * Holds a user name and a password for an account. Both properties store and return the references
 * they are given without any checks, so the SecureString object is the same one the caller set.
 */
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class AccountInfo
    {
        private SecureString password;

        private string userName;

        public SecureString Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }
        
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }
    }
}
