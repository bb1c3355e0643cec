/*
 * Watches the common account node and turns each later change of its data into an event carrying
 * the parsed user name and password. CreateSubscriptions registers one client subscription for
 * data and editing changes on the common account path. TryCreateEvent drops initial data and other
 * masks and relies on TryParceAccountInfo, which ChangeResultAccountInfoPolicy also calls
 * directly.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
	/// <summary>
	/// Изменение глобальной учетной записи. /ComonAccountInfo
	/// </summary>
	public class ChangeCommonAccountInfoPolicy : ISubscriptionPolicy<CommonAccountInfoSubscriptionEventArgs>
    {
        /// <summary>
        /// Returns a new list holding one new subscription each time it is called.
        /// </summary>
        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            IConfigServerSubscription vkSubscription;
            List<IConfigServerSubscription> result = new List<IConfigServerSubscription>();
            //Подписываемся на изменения в локальном аккаунтен на сервере. По умолчанию на сервере локально
            vkSubscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                            EnumSubscribeOptions.soClient,
                            EnumNodeModifyContent.mcData | EnumNodeModifyContent.mcEditing,
                            ConfigServerNames.CommonAccountInfoPath,
                            null);
            result.Add(vkSubscription);
            return result; 
        }
    

        public bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, 
            ISubscribeModification subscriptionModification, out CommonAccountInfoSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            // Initial data produces no event, so only changes after subscribing are reported.
            if (bInitialData)
            {
                return false;
            }
            // The mask is compared for equality with each single flag, so a modification reporting
            // both flags at once matches neither.
            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.mcData || 
                subscriptionModification.ModifyMask == EnumNodeModifyContent.mcEditing)
            {
                CommonAccountInfo accountInfo = null;
                if (TryParceAccountInfo(subscriptionModification, out accountInfo))
                {
                    eventArgs = new CommonAccountInfoSubscriptionEventArgs(accountInfo);
                    return true;
                }
                return false;
            }
            //По сути этот путь не может получиться, так как подписка у нас только изменение данных или изменение дочерней ноды
            return false;
        }


        /// <summary>
        /// Requires the modification path to equal the common account path exactly, ignoring case,
        /// and requires both the user name and password attributes to be present. If any check
        /// fails, the out value stays null and false is returned.
        /// </summary>
        public bool TryParceAccountInfo(ISubscribeModification subscriptionModification, 
            out CommonAccountInfo commonAccountInfo)
        {
            commonAccountInfo = null;
            //Путь подписки должен быть точно таким же, как и подписка. Не должно быть лишних подпапок
            if (subscriptionModification.Path.Equals(ConfigServerNames.CommonAccountInfoPath, StringComparison.OrdinalIgnoreCase))
            {
                IACNode accountInfo = subscriptionModification.ModifiedData;
                IACNodeAttribute userName = accountInfo.CheckAttribute(ConfigServerNames.AccountInfoUsernameAttribute);
                if (userName == null)
                {
                    return false;
                }
                string userNameStr = userName.GetString();
                IACNodeAttribute userPassword = accountInfo.CheckAttribute(ConfigServerNames.AccountInfoPasswordAttribute);
                if (userPassword == null)
                {
                    return false;
                }
                // The password attribute is read as a plain string and converted into a
                // SecureString for the result.
                System.Security.SecureString password = SecureStringServices.StringToSecureString(userPassword.GetString());
                commonAccountInfo = new CommonAccountInfo(password, userNameStr);
                return true;
            }
            return false;
        }
    }
}
