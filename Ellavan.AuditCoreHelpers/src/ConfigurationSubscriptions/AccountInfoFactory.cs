/*
 * Works out the credentials that actually apply to a managed object by choosing between its own
 * account and the common account.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public static class AccountInfoFactory
    {
        public static ManagedObjectAccountInfo CreateResultAccountInfo(ManagedObjectAccountInfo moAccountInfo, CommonAccountInfo commonAccountInfo)
        {
            var useDefaultAccount = moAccountInfo.UseDefaultAccount;
            var managedObjectGuid = moAccountInfo.ManagedObjectGuid;
            // When UseDefaultAccount is true, both name and password come from commonAccountInfo;
            // when it is false, both come from moAccountInfo. The flag and the Guid always come
            // from moAccountInfo. Only the chosen branch is evaluated, so commonAccountInfo may be
            // null when the flag is false.
            var password = useDefaultAccount ? commonAccountInfo.AccountPassword : moAccountInfo.AccountPassword;
            var userName = useDefaultAccount ? commonAccountInfo.AccountName : moAccountInfo.AccountName;

            return new ManagedObjectAccountInfo(password, userName, useDefaultAccount, managedObjectGuid);
        }
    }
}
