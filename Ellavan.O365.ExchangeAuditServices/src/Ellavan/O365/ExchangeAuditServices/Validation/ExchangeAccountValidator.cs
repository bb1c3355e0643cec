/*
 * Validates Exchange account settings over a PowerShell connection it is given. Validate connects
 * and verifies using the account's user name, and GetTenantName reads the cloud domain over the
 * same connection.
 */
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Exchange;

namespace Ellavan.O365.ExchangeAuditServices.Validation
{
    public class ExchangeAccountValidator : IValidator
    {
        /// <summary>
        /// A single mutable list shared by all instances, so any change made through this field is
        /// seen everywhere.
        /// </summary>
        public static List<string> ImportedCmdlets = new List<string> { "Get-Mailbox", "Search-MailboxAuditLog", "Get-ConfigurationPolicyChange" };
        private readonly IPowershellConnection _powershellConnection;
        private readonly AccountInfo _accountInfo;

        public ExchangeAccountValidator(IPowershellConnection conn, AccountInfo acc)
        {
            _powershellConnection = conn;
            _accountInfo = acc;
        }

        public void Validate()
        {
            ExchangeAdminHelper.ConnectAndVerify(_accountInfo.UserName, _powershellConnection);
        }
        public string GetTenantName()
        {
            return ExchangeAdminHelper.GetCloudDomain(_powershellConnection);
        }
    }
}
