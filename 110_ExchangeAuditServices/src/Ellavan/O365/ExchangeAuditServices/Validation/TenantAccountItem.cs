using System;

namespace Ellavan.O365.ExchangeAuditServices.Validation
{
    /// <summary>
    /// One entry of the persisted tenant map. Note that the constructor takes the account name
    /// first.
    /// </summary>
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
