/*
 * Watches the common account-info node and produces an event carrying its user name and password
 * when its data is modified or when it is added. CreateSubscriptions registers one child-only
 * subscription for both change kinds. TryCreateEvent drops initial data and other masks, then
 * TryParceAccountInfo checks the exact path, reads both attributes and wraps the password in a
 * SecureString. TryParceAccountInfo is public and is also called directly by
 * ChangeResultAccountInfoPolicy, including for initial data.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class ChangeCommonAccountInfoPolicy : ISubscriptionPolicy<CommonAccountInfoSubscriptionEventArgs>
    {
        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            IConfigServerSubscription serverSubscription;
            var subscriptions = new List<IConfigServerSubscription>();

            serverSubscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                EnumSubscribeOptions.eReadData | EnumSubscribeOptions.eChildrenOnly | EnumSubscribeOptions.eWantModifyContent,
                EnumNodeModifyContent.eModifyData | EnumNodeModifyContent.eAdd,
                ConfigServerNames.CommonAccountInfoPath,
                null
                );
            subscriptions.Add(serverSubscription);

            return subscriptions;
        }

        public bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out CommonAccountInfoSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            if (bInitialData)
                return false;

            // Each mask is compared by equality, so a single modification reporting both flags at
            // once matches neither and yields no event.
            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.eModifyData || subscriptionModification.ModifyMask == EnumNodeModifyContent.eAdd)
            {
                CommonAccountInfo info = null;
                if (TryParceAccountInfo(subscriptionModification, out info))
                {
                    eventArgs = new CommonAccountInfoSubscriptionEventArgs(info);
                    return true;
                }

                return false;
            }

            return false;
        }


        public bool TryParceAccountInfo(ISubscribeModification subscriptionModification,out CommonAccountInfo commonAccountInfo)
        {
            commonAccountInfo = null;
            // Only the exact path, compared case-insensitively, is parsed; modifications on nodes
            // below it return false.
            if (subscriptionModification.Path.Equals(ConfigServerNames.CommonAccountInfoPath, System.StringComparison.OrdinalIgnoreCase))
            {
                var accountInfoNode = subscriptionModification.ModifiedData;

                var userNameAttribute = accountInfoNode.CheckAttribute(ConfigServerNames.AccountInfoUsernameAttribute);
                // A missing user name or password attribute returns false and leaves the out value
                // null. Empty strings are accepted as they are.
                if (userNameAttribute == null)
                    return false;

                var userName = userNameAttribute.GetString();

                var passwordAttribute = accountInfoNode.CheckAttribute(ConfigServerNames.AccountInfoPasswordAttribute);
                if (passwordAttribute == null)
                    return false;

                // The attribute's plain string is converted to a SecureString before it is stored
                // in CommonAccountInfo.
                var password = SecureStringServices.StringToSecureString(passwordAttribute.GetString());

                commonAccountInfo = new CommonAccountInfo(password, userName);

                return true;
            }

            return false;
        }
    }
}
