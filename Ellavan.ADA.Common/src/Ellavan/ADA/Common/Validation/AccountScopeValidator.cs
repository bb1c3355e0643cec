/*
 * Tests access to a directory scope by opening its root DSE with an account's credentials.
 * Validate keeps no result: the created object is discarded, and any failure surfaces as an
 * exception from the RootDSE constructor.
 */
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.Common.Validation
{
    public class AccountScopeValidator : IValidator
    {
        private readonly AccountInfo accountInfo;
        private readonly string scopeName;

        public AccountScopeValidator(AccountInfo accountInfo, string scopeName)
        {
            this.accountInfo = accountInfo;
            this.scopeName = scopeName;
        }

        public void Validate()
        {
           // Constructing the object is the whole check; the password is converted with
           // SecureStringToString for this call only.
           new RootDSE(scopeName, accountInfo.UserName,
                                        accountInfo.Password.SecureStringToString());
        }
    }
}
