/*
 * Pairs an account name with a tenant name; the constructor takes the account first and the tenant
 * second.
 */
using System;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    [Serializable]
    public class TenantAccountItem
    {
        public string TenantName;
        public string AccountName;

        public TenantAccountItem(string AccountName, string TenantName)
        {
            this.TenantName = TenantName;
            this.AccountName = AccountName;
        }
    }
}
