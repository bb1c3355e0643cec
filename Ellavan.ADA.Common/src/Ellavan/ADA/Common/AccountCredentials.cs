// Written from its callers (CTaskInfo.DataProcessingAccount, set from the scope's account in
// TaskInfoProviderHelper and passed on to the PowerShell, audit and dump callers): a user name and its password.
using System.Security;

namespace Ellavan.ADA.Common
{
    public class AccountCredentials
    {
        public string UserName { get; set; }

        public SecureString Password { get; set; }
    }
}
