/*
 * Account details for one managed object: the base account name and password, plus whether the
 * default account is used and which managed object they belong to. All values are fixed in the
 * constructor. The Compare extension treats two instances as equal when all four values match, and
 * the event args class carries one instance to subscribers.
 */
using System;
using Ellavan.Common.Services.Security;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// Информация об учетной записи для объекта наблюдения
    /// </summary>
    public class  ManagedObjectAccountInfo : CommonAccountInfo
    {
        public ManagedObjectAccountInfo(SecureString accountPassword, string accountName, bool useDefaultAccount, Guid managedObjectGuid)
            : base(accountPassword, accountName)
        {
            // Both values are set only here through private setters, so an instance cannot change
            // after construction.
            SetUseDefaultAccount(useDefaultAccount);
            SetManagedObjectGuid(managedObjectGuid);
        }

        #region UseDefaultAccount
        /// <summary>
        /// Используется ли учетная запись по умолчанию
        /// </summary>
        public bool UseDefaultAccount
        {
            get { return this._useDefaultAccount; }
        }
        #endregion

        private void SetUseDefaultAccount(bool useDefaultAccount)
        {
            this._useDefaultAccount = useDefaultAccount;
        }

        private bool _useDefaultAccount;

        #region ManagedObjectGuid
        /// <summary>
        /// Идентификатор объекта наблюдения
        /// </summary>
        public Guid ManagedObjectGuid
        {
            get { return this._managedObjectGuid; }
        }
        #endregion

        private void SetManagedObjectGuid(Guid managedObjectGuid)
        {
            this._managedObjectGuid = managedObjectGuid;
        }

        private Guid _managedObjectGuid;
    }

    public static class ManagedObjectAccountInfoHelper
    {
        /// <summary>
        /// Сравнить объект с его экземпляров
        /// </summary>
        /// <param name="moa"></param>
        /// <param name="mo"></param>
        /// <returns></returns>
        public static bool Compare(this ManagedObjectAccountInfo moa, ManagedObjectAccountInfo mo)
        {
            if(moa.UseDefaultAccount == mo.UseDefaultAccount)
            {
                if (moa.AccountName.Equals(mo.AccountName, StringComparison.OrdinalIgnoreCase))
                {
                    if (SecureStringServices.SecureStringEqual(moa.AccountPassword, mo.AccountPassword, StringComparison.OrdinalIgnoreCase))
                        return (moa.ManagedObjectGuid == mo.ManagedObjectGuid);
                }               
            }
            return false;
        }
    }

    /// <summary>
    /// <para>Класс для аргументов события изменения аккаунта для объекта наблюдения
    /// Класс для обеспечения опознавания класса события</para>
    /// </summary>
    public class ManagedObjectAccountInfoSubscriptionEventArgs : EventArgs
    {
        #region fields
        /// <summary>
        /// Set once in the constructor and read through ManagedObjectAccountInfo.
        /// </summary>
        private ManagedObjectAccountInfo _moai;
        #endregion

        #region ctor
        public ManagedObjectAccountInfoSubscriptionEventArgs(ManagedObjectAccountInfo managedObjectAccountInfo)
        {
            SetManagedObjectAccountInfo(managedObjectAccountInfo);
        }
        #endregion

        #region properties
        public ManagedObjectAccountInfo ManagedObjectAccountInfo
        {
            get { return this._moai; }
        }
        #endregion

        #region methods
        private void SetManagedObjectAccountInfo(ManagedObjectAccountInfo moai)
        {
            this._moai = moai;
        }
        #endregion
    }
}
