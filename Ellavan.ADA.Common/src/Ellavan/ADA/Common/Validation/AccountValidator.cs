/*
 * Validates an account's credentials against the directory, then pauses before returning.
 */
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.Common.Validation
{
    public class AccountValidator : IValidator
    {
        private readonly AccountInfo account;
        private readonly int kerberosServiceTicketBindingTimeInSeconds;

        public AccountValidator(AccountInfo accountInfo, int kerberosServiceTicketBindingTimeInSeconds)
        {
            this.account = accountInfo;
            this.kerberosServiceTicketBindingTimeInSeconds = kerberosServiceTicketBindingTimeInSeconds;
        }

        public void Validate()
        {
            AccountUtils.ValidateUser(account.UserName, account.Password.SecureStringToString());
            // Thread.Sleep(int) counts milliseconds, so the pause lasts that many milliseconds; it
            // runs only when ValidateUser returned without throwing.
            Thread.Sleep(kerberosServiceTicketBindingTimeInSeconds);
        }
    }
}
