/*
 * Holders with private setters. CommonAccountInfo pairs a user name with a SecureString password
 * for the shared account, and CommonAccountInfoSubscriptionEventArgs carries one such instance to
 * subscribers. Both keep the references they are given.
 */
using Ellavan.AuditCore;
using System;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    #region CommonAccountInfo
    public class CommonAccountInfo
    {
        private string _accountName;
        private SecureString _accountPassword;

        /// <summary>
        /// Neither argument is checked, so a null name or password is stored as given.
        /// </summary>
        public CommonAccountInfo(SecureString accountPassword, string accountName)
        {
            AccountPassword = accountPassword;
            AccountName = accountName;
        }
        
        public string AccountName { get => _accountName; private set => _accountName = value; }
        public SecureString AccountPassword { get => _accountPassword; private set => _accountPassword = value; }
    }
    #endregion

    #region CommonAccountInfoSubscriptionEventArgs
    public class CommonAccountInfoSubscriptionEventArgs : EventArgs
    {
        private CommonAccountInfo _accountInfo;
        public CommonAccountInfoSubscriptionEventArgs(CommonAccountInfo accountInfo)
        {
            AccountInfo = accountInfo;
        }
        public CommonAccountInfo AccountInfo { get => _accountInfo; private set => _accountInfo = value; }
    }
    #endregion
}
