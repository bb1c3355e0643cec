/*
 * Watches the managed-objects tree for one managed object's account-info node and produces an
 * event with its user name, password and use-default flag when that node's data is modified or
 * when it is added. CreateSubscriptions registers one child-only subscription on the
 * managed-objects path, and TryCreateEvent filters out initial data and other masks. The path
 * overload of TryParceAccountInfo checks the path shape and the Guid, then the node overload reads
 * the three attributes. The node overload is public and is also called directly by
 * ChangeResultAccountInfoPolicy when it scans initial data.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    #region ChangeManagedObjectAccountInfoPolicy
    public class ChangeManagedObjectAccountInfoPolicy : ISubscriptionPolicy<ManagedObjectAccountInfoSubscriptionEventArgs>
    {
        public ChangeManagedObjectAccountInfoPolicy(Guid managedObjectsGuid) 
        { 
            ManagedObjectsGuid = managedObjectsGuid; 
        }

        private Guid _managedObjectsGuid;
        /// <summary>
        /// Guid of the one managed object whose account info this policy reports; the constructor
        /// sets it.
        /// </summary>
        public Guid ManagedObjectsGuid { get => _managedObjectsGuid; protected set => _managedObjectsGuid = value; }

        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            IConfigServerSubscription serverSubscription;
            var subscriptions = new List<IConfigServerSubscription>();

            serverSubscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                EnumSubscribeOptions.eReadData | EnumSubscribeOptions.eChildrenOnly | EnumSubscribeOptions.eWantModifyContent,
                EnumNodeModifyContent.eModifyData | EnumNodeModifyContent.eAdd,
                ConfigServerNames.ManagedObjectsPath,
                null
                );
            subscriptions.Add(serverSubscription);

            return subscriptions;
        }
        public bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out ManagedObjectAccountInfoSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            if (bInitialData)
                return false;

            // Masks are compared by equality, as in the common-account policy, and initial data
            // has already been dropped before this check.
            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.eModifyData || subscriptionModification.ModifyMask == EnumNodeModifyContent.eAdd)
            {
                ManagedObjectAccountInfo info = null;
                if (TryParceAccountInfo(subscriptionModification, out info))
                {
                    eventArgs = new ManagedObjectAccountInfoSubscriptionEventArgs(info);
                    return true;
                }

                return false;
            }

            return false;
        }

        public bool TryParceAccountInfo(ISubscribeModification subscriptionModification, out ManagedObjectAccountInfo managedObjectAccountInfo)
        {
            managedObjectAccountInfo = null;
            // Uses a case-insensitive prefix test, then the trimmed path must split into exactly
            // four segments: index 2 is the managed-object Guid and index 3 the account-info root
            // name. Five-segment audit-system paths under the same root fail here.
            if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath, StringComparison.OrdinalIgnoreCase))
            {
                var separator = new char[] { ConfigServerNames.Splitter };
                string[] pathTokens = subscriptionModification.Path.Trim(separator).Split(separator);
                if (pathTokens.Length != 4)
                    return false;

                if (pathTokens[3].Equals(ConfigServerNames.AccountInfoRootName, StringComparison.OrdinalIgnoreCase))
                {
                    Guid managedObjectGuid;
                    if (!GuidServices.TryParse(pathTokens[2], out managedObjectGuid))
                        return false;

                    // Changes to other managed objects in the same subtree are dropped.
                    if (ManagedObjectsGuid != managedObjectGuid)
                        return false;

                    IACNode accountInfoNode = subscriptionModification.ModifiedData;
                    return TryParceAccountInfo(accountInfoNode, out managedObjectAccountInfo, managedObjectGuid);
                }
            }


            return false;
        }

        /// <summary>
        /// Needs all three attributes. If any is missing it returns false with the out value null,
        /// even after the name and password were read. moGuid is stored as passed in, not read from
        /// the node.
        /// </summary>
        public bool TryParceAccountInfo(IACNode accountInfoNode,out ManagedObjectAccountInfo managedObjectAccountInfo, Guid moGuid)
        {
            managedObjectAccountInfo = null;

            var userNameAttribute = accountInfoNode.CheckAttribute(ConfigServerNames.AccountInfoUsernameAttribute);
            if (userNameAttribute == null)
                return false;

            var userName = userNameAttribute.GetString();

            var passwordAttribute = accountInfoNode.CheckAttribute(ConfigServerNames.AccountInfoPasswordAttribute);
            if (passwordAttribute == null)
                return false;

            var password = SecureStringServices.StringToSecureString(passwordAttribute.GetString());

            var useDefaultAttribute = accountInfoNode.CheckAttribute(ConfigServerNames.ManagedObjectUseDefaultAccountAttribute);
            if (useDefaultAttribute == null)
            {
                return false;
            }

            // When this is true, AccountInfoFactory later replaces this node's name and password
            // with the common account's.
            bool useDefaultAccount = useDefaultAttribute.GetBool();

            managedObjectAccountInfo = new ManagedObjectAccountInfo(password, userName, useDefaultAccount, moGuid);

            return true;
        }
    }
    #endregion
}
