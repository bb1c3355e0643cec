/*
 * Pairs an account user name with its password, held as a SecureString.
 */
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class AccountInfo
    {
        public SecureString Password { get; set; }

        public string UserName { get; set; }
    }
}
