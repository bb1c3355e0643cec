/*
 * Watches the account settings of one managed object, chosen by the GUID given to the constructor.
 * It subscribes to data and editing changes under the whole managed objects path. TryCreateEvent
 * then ignores initial data and other masks, and uses TryParceAccountInfo to keep only changes to
 * that object's AccountInfo node and to read its name, password and default-account flag.
 * ChangeResultAccountInfoPolicy also calls the node-level overload on the account node it finds in
 * initial data.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
	/// <summary>
	/// Изменение glabal учетной записи. Global_AccountInfo
	/// </summary>
	public class ChangeManagedObjectAccountInfoPolicy : ISubscriptionPolicy<ManagedObjectAccountInfoSubscriptionEventArgs>
    {
     
        Guid _managedObjectsGuid;
        public ChangeManagedObjectAccountInfoPolicy(Guid managedObjectsGuid)
        {
           ManagedObjectsGuid = managedObjectsGuid;
        }
        public Guid ManagedObjectsGuid
        {
           get{return _managedObjectsGuid;}
           protected set{_managedObjectsGuid = value;}
        }

        /// <summary>
        /// The subscription covers every managed object; narrowing to the tracked object happens
        /// later, during path parsing.
        /// </summary>
        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            IConfigServerSubscription vkSubscription;
            List<IConfigServerSubscription> result = new List<IConfigServerSubscription>();
            //Подписываемся на изменения в локальном аккаунтен на сервере. По умолчанию на сервере локально
            vkSubscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                            EnumSubscribeOptions.soClient,
                            //Первый раз должно прийти mcData, а потом при сохранении mcEditing
                            EnumNodeModifyContent.mcData | EnumNodeModifyContent.mcEditing,
                            ConfigServerNames.ManagedObjectsPath,
                            null);
            result.Add(vkSubscription);
            return result; 
        }

        public bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, 
            ISubscribeModification subscriptionModification, out ManagedObjectAccountInfoSubscriptionEventArgs eventArgs)
        {
            eventArgs = null;
            // Initial data is never turned into an event.
            if (bInitialData)
            {
                return false;
            }
            // The comparison is exact, so a mask combining both flags matches neither and yields
            // no event.
            if (subscriptionModification.ModifyMask == EnumNodeModifyContent.mcData || 
                subscriptionModification.ModifyMask == EnumNodeModifyContent.mcEditing)
            {
                ManagedObjectAccountInfo accountInfo = null;
                if (TryParceAccountInfo(subscriptionModification, out accountInfo))
                {
                    eventArgs = new ManagedObjectAccountInfoSubscriptionEventArgs(accountInfo);
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// After trimming and splitting on the splitter, the path must give exactly four segments:
        /// two before the object GUID at index 2, and AccountInfo at index 3. A shorter or deeper
        /// path, another root name, an unparsable GUID or another object returns false with a null
        /// result.
        /// </summary>
        public bool TryParceAccountInfo(ISubscribeModification subscriptionModification, 
            out ManagedObjectAccountInfo managedObjectAccountInfo)
        {
            managedObjectAccountInfo = null;
            // /ManagedObjects/{managedObjectGuid}/AccountInfo
            if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath, StringComparison.OrdinalIgnoreCase))
            {
                string[] path = subscriptionModification.Path.Trim(ConfigServerNames.Splitter).Split(ConfigServerNames.Splitter);
                //  /ManagedObjects/{managedObjectGuid}/AccountInfo
                if (path.Length != 4) 
                {
                    return false;
                }
                //Шаг 0: проверим, действительно ли нам пришла подписка на AccountInfo
                if (path[3].Equals(ConfigServerNames.AccountInfoRootName, StringComparison.OrdinalIgnoreCase))
                {
                    //Шаг 1: получим ManagedObject id
                    Guid moGuid;
                    if (!GuidServices.TryParse(path[2], out moGuid))
                    {
                        //ошибка конвертации
                        return false;
                    }
                    // Changes to other managed objects reach this policy too, because the
                    // subscription is on the shared path; they are discarded here.
                    if (ManagedObjectsGuid != moGuid)
                    {
                        return false;
                    }
                    IACNode accountInfo = subscriptionModification.ModifiedData;
                    return TryParceAccountInfo(accountInfo, out managedObjectAccountInfo, moGuid);
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the account from the node itself without checking any path. The user name,
        /// password and use-default-account attributes must all exist; a missing one leaves the
        /// result null and returns false.
        /// </summary>
        public bool TryParceAccountInfo(IACNode accountInfoNode, out ManagedObjectAccountInfo managedObjectAccountInfo, Guid moGuid)
        {
            managedObjectAccountInfo = null;
            IACNodeAttribute userName = accountInfoNode.CheckAttribute(ConfigServerNames.AccountInfoUsernameAttribute);
            if (userName == null)
            {
                return false;
            }
            string userNameStr = userName.GetString();
            IACNodeAttribute userPassword = accountInfoNode.CheckAttribute(ConfigServerNames.AccountInfoPasswordAttribute);
            if (userPassword == null)
            {
                return false;
            }
            // The password is converted from the attribute's plain string to a SecureString.
            System.Security.SecureString password = SecureStringServices.StringToSecureString(userPassword.GetString());
            IACNodeAttribute useDefaultAccount = accountInfoNode.CheckAttribute(ConfigServerNames.ManagedObjectUseDefaultAccountAttribute);
            if (useDefaultAccount == null)
            {
                return false;
            }
            bool useDefaultAccountValue = useDefaultAccount.GetBool();
            // The object GUID is taken from the caller, not from the node.
            managedObjectAccountInfo = new  ManagedObjectAccountInfo(password, userNameStr, useDefaultAccountValue, moGuid);
            return true;
        }

    }
}
