/*
 * Tracks the account that effectively applies to one managed object and raises an event only when
 * that account changes. It combines the subscriptions of a managed-object policy and a
 * common-account policy. It caches the object's own settings and the common account from initial
 * data. On later changes it recomputes the effective account through AccountInfoFactory and
 * compares name and password before and after. Each call updates the caches, so the outcome
 * depends on the modifications seen earlier.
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
    public class ChangeResultAccountInfoPolicy : ISubscriptionPolicy<ManagedObjectAccountInfoSubscriptionEventArgs>
    {
        Guid _managedObjectsGuid;
        /// <summary>
        /// These helpers are used here only for creating subscriptions and parsing; their own
        /// TryCreateEvent methods are not called.
        /// </summary>
        ChangeManagedObjectAccountInfoPolicy _changeManagedAccInfo;
        ChangeCommonAccountInfoPolicy _changeCommonAccInfo;
        /// <summary>
        /// These caches are filled from initial data. They stay null until that data arrives, and
        /// the managed object change branch below reads them without a null check.
        /// </summary>
        CommonAccountInfo _cachedGlobalInfo;
        ManagedObjectAccountInfo _cachedManagedObjectAccInfo;
        /// <summary>
        /// Both helper policies work against the same managed object GUID, so parsing filters on
        /// the object this policy tracks.
        /// </summary>
        public ChangeResultAccountInfoPolicy(Guid managedObjectsGuid)
        {
            ManagedObjectsGuid = managedObjectsGuid;
            _changeManagedAccInfo = new ChangeManagedObjectAccountInfoPolicy(managedObjectsGuid);
            _changeCommonAccInfo = new ChangeCommonAccountInfoPolicy();
        }
        public Guid ManagedObjectsGuid
        {
            get { return _managedObjectsGuid; }
            protected set { _managedObjectsGuid = value; }
        }

        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            List<IConfigServerSubscription> result = new List<IConfigServerSubscription>();
            result.AddRange(_changeManagedAccInfo.CreateSubscriptions());
            result.AddRange(_changeCommonAccInfo.CreateSubscriptions());
            return result;
        }

        public bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, 
            ISubscribeModification subscriptionModification, out ManagedObjectAccountInfoSubscriptionEventArgs eventArgs)
        {
            bool result = false;
            eventArgs = null;
            // Initial data only fills the caches and never raises an event, whatever it contains.
            if (bInitialData)
            {
                if (subscriptionModification.Path.Equals(ConfigServerNames.CommonAccountInfoPath, StringComparison.OrdinalIgnoreCase))
                {
                    // A failed parse overwrites the cache with null, because the parser assigns
                    // null to its out value before checking anything.
                    _changeCommonAccInfo.TryParceAccountInfo(subscriptionModification, out _cachedGlobalInfo);
                }
                else if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath, StringComparison.OrdinalIgnoreCase))
                {
                    InitialManagedObjectAccountInfo(subscriptionModification);
                }
            }
            else
            {

                if (subscriptionModification.ModifyMask == EnumNodeModifyContent.mcData || 
                    subscriptionModification.ModifyMask == EnumNodeModifyContent.mcEditing)
                {
                    if (subscriptionModification.Path.Equals(ConfigServerNames.CommonAccountInfoPath, StringComparison.OrdinalIgnoreCase))
                    {
                        CommonAccountInfo modifiedAccInfo;
                        if (!_changeCommonAccInfo.TryParceAccountInfo(subscriptionModification, out modifiedAccInfo))
                        {
                            return result;
                        }

                        // A common account change matters only when the managed object uses the
                        // default account. In that case the event is raised if the cached common
                        // account is absent or its name or password differs. Example: cached name
                        // A, new name B, flag set: an event with B is raised. With the flag clear
                        // there is no event, but the cache still becomes B.
                        if (_cachedManagedObjectAccInfo != null && _cachedManagedObjectAccInfo.UseDefaultAccount)
                        {
                            //при изменении глобального аккаунта, так как используем его
                            if (_cachedGlobalInfo == null ||
                                !_cachedGlobalInfo.AccountName.Equals(modifiedAccInfo.AccountName) ||
                                !SecureStringServices.SecureStringEqual(_cachedGlobalInfo.AccountPassword, modifiedAccInfo.AccountPassword))
                            {
                                ManagedObjectAccountInfo resulAccountInfo = AccountInfoFactory.CreateResultAccountInfo(
                                    _cachedManagedObjectAccInfo, modifiedAccInfo);
                                eventArgs = new ManagedObjectAccountInfoSubscriptionEventArgs(resulAccountInfo);
                                result = true;
                            }
                        }
                        _cachedGlobalInfo = modifiedAccInfo;
                        return result;
                    }
                }

                // Reached when the mask is neither data nor editing, and when the path is not the
                // common account path. The managed object parser then applies its own path and
                // GUID filter, without any mask check.
                if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath, StringComparison.OrdinalIgnoreCase))
                {
                    ManagedObjectAccountInfo modifiedAccInfo;
                    if (!_changeManagedAccInfo.TryParceAccountInfo(subscriptionModification, out modifiedAccInfo))
                    {
                        return result;
                    }

                    // The effective account is computed once from the old cached settings and once
                    // from the new ones, against the same common account, and the two are
                    // compared. Example: with the default flag set, changing only the object's own
                    // password leaves both effective accounts equal to the common one, so no event
                    // is raised.
                    ManagedObjectAccountInfo resulAccountInfo = AccountInfoFactory.CreateResultAccountInfo(
                                    _cachedManagedObjectAccInfo, _cachedGlobalInfo);
                    
                    ManagedObjectAccountInfo newResulAccountInfo = AccountInfoFactory.CreateResultAccountInfo(
                                    modifiedAccInfo, _cachedGlobalInfo);
                    //Только если изменился результирующий account
                    if (!newResulAccountInfo.AccountName.Equals(resulAccountInfo.AccountName) ||
                        !SecureStringServices.SecureStringEqual(newResulAccountInfo.AccountPassword, resulAccountInfo.AccountPassword))
                    {
                        eventArgs = new ManagedObjectAccountInfoSubscriptionEventArgs(newResulAccountInfo);
                        result = true;
                    }
                    // The cache is updated even when no event was raised, so the next comparison
                    // starts from these settings.
                    _cachedManagedObjectAccInfo = modifiedAccInfo;
                }
            }
            return result;
        }

        /// <summary>
        /// Handles only the modification whose path equals the managed objects path exactly and
        /// case-sensitively; deeper initial-data paths are ignored. It scans the child nodes,
        /// skipping names that are not GUIDs or that belong to other objects. For the tracked
        /// object it caches the parsed account node, and a failed parse stores null.
        /// </summary>
        protected void InitialManagedObjectAccountInfo(ISubscribeModification subscriptionModification)
        {
            if (!subscriptionModification.Path.Equals(ConfigServerNames.ManagedObjectsPath))
            {
                return;
            }
            IACNode node = subscriptionModification.ModifiedData;
            foreach (string childName in node.ChildrenDict.Keys)
            {
                IACNode child = node.ChildrenDict[childName];
                Guid moGuid;
                if (!GuidServices.TryParse(child.Name, out moGuid))
                {
                    continue;
                }
                IACNode commonInfo;
                if (ManagedObjectsGuid != moGuid)
                {
                    continue;
                }
                if (child.ChildrenDict.TryGetValue(ConfigServerNames.ManagedObjectAccountInfoNode, out commonInfo))
                {
                    ManagedObjectAccountInfo  moAccountInfo;
                    _changeManagedAccInfo.TryParceAccountInfo(commonInfo, out moAccountInfo, moGuid);
                    _cachedManagedObjectAccInfo = moAccountInfo;
                }
            }
        }
    }
}
