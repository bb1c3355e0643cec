/*
 * One account-to-tenant row of tenant_accounts.xml. Public fields and a parameterless constructor
 * let the XML serializer read and write it.
 */
using System;

namespace Ellavan.O365.ExchangeAuditServices.Validation
{
    [Serializable]
    public class TenantAccountItem
    {
        public string TenantName;
        public string AccountName;

        /// <summary>For the XML serializer that reads and writes tenant_accounts.xml.</summary>
        public TenantAccountItem()
        {
        }

        /// <summary>
        /// The parameters come in account-then-tenant order, the reverse of the field order.
        /// </summary>
        public TenantAccountItem(string AccountName, string TenantName)
        {
            this.TenantName = TenantName;
            this.AccountName = AccountName;
        }
    }
}
