/*
 * Combines the managed-object and common account-info policies to report the credentials that
 * actually apply to one managed object, raising an event only when the merged name or password
 * changes. Initial data fills two caches: the common info and this object's own info. Each later
 * modification updates one cache, and the merged result before and after the update is compared
 * using AccountInfoFactory.CreateResultAccountInfo and SecureStringServices.SecureStringEqual. A
 * common-account change matters only while the cached object uses the default account.
 */
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    public class ChangeResultAccountInfoPolicy : ISubscriptionPolicy<ManagedObjectAccountInfoSubscriptionEventArgs>
    {
        private readonly ChangeManagedObjectAccountInfoPolicy _moPolicy;
        private readonly ChangeCommonAccountInfoPolicy _commonPolicy;
        /// <summary>
        /// Cached state filled from initial data and then replaced after each change. Either may be
        /// null until complete account info has been seen; an unknown old value counts as changed.
        /// </summary>
        private CommonAccountInfo _commonAccountInfo;
        private ManagedObjectAccountInfo _moAccountInfo;
        public ChangeResultAccountInfoPolicy(Guid managedObjectsGuid)
        {
            ManagedObjectsGuid = managedObjectsGuid;
            _moPolicy = new ChangeManagedObjectAccountInfoPolicy(managedObjectsGuid);
            _commonPolicy = new ChangeCommonAccountInfoPolicy();
        }

        private Guid _managedObjectsGuid;
        public Guid ManagedObjectsGuid { get => _managedObjectsGuid; protected set => _managedObjectsGuid = value; }

        /// <summary>
        /// Returns the managed-object subscription first, then the common one. Modifications from
        /// both arrive in this policy's TryCreateEvent, which tells them apart by path.
        /// </summary>
        public IEnumerable<IConfigServerSubscription> CreateSubscriptions()
        {
            var subscriptions = new List<IConfigServerSubscription>();
            subscriptions.AddRange(_moPolicy.CreateSubscriptions());
            subscriptions.AddRange(_commonPolicy.CreateSubscriptions());
            return subscriptions;
        }

        public bool TryCreateEvent(IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out ManagedObjectAccountInfoSubscriptionEventArgs eventArgs)
        {
            bool createEvent = false;
            eventArgs = null;

            if (bInitialData)
            {
                if(subscriptionModification.Path.Equals(ConfigServerNames.CommonAccountInfoPath, System.StringComparison.OrdinalIgnoreCase))
                {
                    // A failed parse sets the cache to null rather than keeping an older value.
                    _commonPolicy.TryParceAccountInfo(subscriptionModification, out _commonAccountInfo);
                }
                else if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath, System.StringComparison.OrdinalIgnoreCase))
                {
                    InitialManagedObjectAccountInfo(subscriptionModification);
                }
            }
            else
            {
                // This mask check guards only the common-account branch. The managed-object branch
                // below runs for any mask outside initial data.
                if (subscriptionModification.ModifyMask == EnumNodeModifyContent.eModifyData || subscriptionModification.ModifyMask == EnumNodeModifyContent.eAdd)
                {
                    if (subscriptionModification.Path.Equals(ConfigServerNames.CommonAccountInfoPath, StringComparison.OrdinalIgnoreCase))
                    {
                        CommonAccountInfo commonAccountInfo;
                        if (!_commonPolicy.TryParceAccountInfo(subscriptionModification, out commonAccountInfo))
                            return createEvent;

                        // Without a cached object that uses the default account, the common cache
                        // is updated and no event is raised. Example: the cached object has
                        // UseDefaultAccount true and the common name changes from a to b, which
                        // gives an event carrying b.
                        if (_moAccountInfo != null && _moAccountInfo.UseDefaultAccount)
                        {
                            if (_commonAccountInfo == null || !_commonAccountInfo.AccountName.Equals(commonAccountInfo.AccountName) || !SecureStringServices.SecureStringEqual(_commonAccountInfo.AccountPassword, commonAccountInfo.AccountPassword))
                            {
                                var resultAccountInfo = AccountInfoFactory.CreateResultAccountInfo(_moAccountInfo, commonAccountInfo);
                                eventArgs = new ManagedObjectAccountInfoSubscriptionEventArgs(resultAccountInfo);
                                createEvent = true;
                            }
                        }
                        _commonAccountInfo = commonAccountInfo;
                        return createEvent;
                    }
                }

                if (subscriptionModification.Path.StartsWith(ConfigServerNames.ManagedObjectsPath, StringComparison.OrdinalIgnoreCase))
                {
                    ManagedObjectAccountInfo mOAccountInfo;
                    if (!_moPolicy.TryParceAccountInfo(subscriptionModification, out mOAccountInfo))
                        return createEvent;

                    // Without a cached common account the default credentials are not known yet,
                    // so the new state is only cached.
                    if (mOAccountInfo.UseDefaultAccount && _commonAccountInfo == null)
                    {
                        _moAccountInfo = mOAccountInfo;
                        return createEvent;
                    }

                    // The old merged result is null when no object state is cached, or when the
                    // cached state used the default account while no common account was cached.
                    var resultOldInfo = _moAccountInfo == null || (_moAccountInfo.UseDefaultAccount && _commonAccountInfo == null) ? null : AccountInfoFactory.CreateResultAccountInfo(_moAccountInfo, _commonAccountInfo);
                    var resultNewInfo = AccountInfoFactory.CreateResultAccountInfo(mOAccountInfo, _commonAccountInfo);
                    // Only the merged name and password are compared, not the flag. Example: a
                    // cached object with its own name svc and flag false switches to a default
                    // account whose name and password equal its own. Both merged results match and
                    // no event is raised, though the cache is still replaced.
                    if (resultOldInfo == null || !resultNewInfo.AccountName.Equals(resultOldInfo.AccountName) || !SecureStringServices.SecureStringEqual(resultNewInfo.AccountPassword, resultOldInfo.AccountPassword))
                    {
                        eventArgs = new ManagedObjectAccountInfoSubscriptionEventArgs(resultNewInfo);
                        createEvent = true;
                    }
                    _moAccountInfo = mOAccountInfo;
                }
            }

            return createEvent;
        }

        /// <summary>
        /// Scans the managed-objects node delivered as initial data for the child whose name parses
        /// to this policy's Guid, and reads that child's account-info node into the cache.
        /// </summary>
        protected void InitialManagedObjectAccountInfo(ISubscribeModification subscriptionModification)
        {
            // Exact, case-sensitive match, so initial data for any node below the managed-objects
            // path is ignored here.
            if (!subscriptionModification.Path.Equals(ConfigServerNames.ManagedObjectsPath))
                return;

            IACNode asRootNode = subscriptionModification.ModifiedData;

            foreach (var key in asRootNode.ChildrenDict.Keys)
            {
                IACNode moNode = asRootNode.ChildrenDict[key];
                Guid managedObjectGuid;
                if (!GuidServices.TryParse(moNode.Name, out managedObjectGuid))
                    continue;

                IACNode accountInfoNode;
                if (!ManagedObjectsGuid.Equals(managedObjectGuid) || !moNode.ChildrenDict.TryGetValue(ConfigServerNames.ManagedObjectAccountInfoNode, out accountInfoNode))
                    continue;

                // Each matching child overwrites the cache, and a failed parse leaves it null.
                _moPolicy.TryParceAccountInfo(accountInfoNode, out _moAccountInfo, managedObjectGuid);
            }
        }
    }
}
