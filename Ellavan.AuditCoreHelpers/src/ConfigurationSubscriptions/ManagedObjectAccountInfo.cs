/*
 * Account credentials for a managed object: name and password held by CommonAccountInfo, plus
 * whether the default account is used and which managed object they belong to, all set at
 * construction.
 */
using Ellavan.Common.Services.Security;
using System;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class ManagedObjectAccountInfo : CommonAccountInfo
    {
        bool _useDefaultAccount;
        Guid _managedObjectGuid;

        public ManagedObjectAccountInfo(SecureString accountPassword, string accountName, bool useDefaultAccount, Guid managedObjectGuid)
            : base(accountPassword, accountName)
        {
            UseDefaultAccount = useDefaultAccount;
            ManagedObjectGuid = managedObjectGuid;
        }

        public bool UseDefaultAccount
        {
            get
            {
                return _useDefaultAccount;
            }
            private set
            {
                _useDefaultAccount = value;
            }
        }

        public Guid ManagedObjectGuid
        {
            get
            {
                return _managedObjectGuid;
            }
            private set
            {
                _managedObjectGuid = value;
            }
        }
    }

    public static class ManagedObjectAccountInfoHelper
    {
        /// <summary>
        /// Value comparison of all four fields: the account name ignores case, the password is
        /// compared ordinally through SecureStringServices, and the Guids must be equal. Both
        /// instances and me.AccountName must be non-null, or a NullReferenceException follows.
        /// </summary>
        public static bool Compare(this ManagedObjectAccountInfo me, ManagedObjectAccountInfo other)
        {
            return me.UseDefaultAccount == other.UseDefaultAccount &&
                me.AccountName.Equals(other.AccountName, StringComparison.OrdinalIgnoreCase) &&
                SecureStringServices.SecureStringEqual(me.AccountPassword, other.AccountPassword, StringComparison.Ordinal) &&
                    me.ManagedObjectGuid == other.ManagedObjectGuid;
        }
    }
}
