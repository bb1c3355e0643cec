/*
 * Combines a managed object's own account settings with the common account to get the account that
 * actually applies. When the object's UseDefaultAccount flag is set, the common name and password
 * are used; otherwise the object's own ones are kept.
 */
using System;
namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public static class AccountInfoFactory
    {
        public static ManagedObjectAccountInfo CreateResultAccountInfo(
            ManagedObjectAccountInfo moAccountInfo, CommonAccountInfo commonAccountInfo)
        {
            //Only when we use default account we should recalulate.
            bool useDefaultAccount = moAccountInfo.UseDefaultAccount;
            Guid moGuid = moAccountInfo.ManagedObjectGuid;
            System.Security.SecureString password;
            string userName;
            if (useDefaultAccount)
            {
                password = commonAccountInfo.AccountPassword;
                userName = commonAccountInfo.AccountName;
            }
            else
            {
                password = moAccountInfo.AccountPassword;
                userName = moAccountInfo.AccountName;
            }
            // The flag and the GUID always come from the managed object, so only the credentials
            // switch source.
            return new ManagedObjectAccountInfo(password, userName, useDefaultAccount, moGuid);
        }
    }
}
