/*
 * Keeps Account objects in a dictionary keyed by a container id and item value pair, running every
 * read and write through the injected lock policy via Utils.ExecuteWithLock. Each public method
 * builds a new CacheKey from its two strings and does one dictionary call inside the lock.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core
{
    public class AccountCache : IAccountCache
    {
        public AccountCache(ILockPolicy lockPolicy)
        {
            if (lockPolicy == null)
                throw new ArgumentNullException("lockPolicy");

            this.lockPolicy = lockPolicy;
            // The dictionary is only touched inside the locked lambdas below, so the lock policy
            // alone decides how safe concurrent callers are.
            accounts = new Dictionary<CacheKey, Account>();
        }

        public void SetAccount(string containerId, string itemValue, Account account)
        {
            Utils
                .ExecuteWithLock(this.lockPolicy, () => this.accounts.AddOrUpdate(this.BuilderCacheKey(containerId, itemValue), account));
        }

        public bool RemoveAccount(string containerId, string itemValue)
        {
            // Passes on the dictionary's Remove result, which is false when no entry had that key.
            return Utils
                .ExecuteWithLock(this.lockPolicy, () => this.accounts.Remove(this.BuilderCacheKey(containerId, itemValue))); ;
        }

        public Account TryGetAccount(string containerId, string itemValue)
        {
            return Utils
                .ExecuteWithLock(this.lockPolicy, () => this.accounts.TryGetValue(this.BuilderCacheKey(containerId, itemValue), null));
        }

        /// <summary>
        /// A new key object is made on every call, so finding an existing entry depends on how
        /// CacheKey defines equality.
        /// </summary>
        private CacheKey BuilderCacheKey(string containerId, string itemValue)
           => new CacheKey { ContainerId = containerId, ItemValue = itemValue };

        readonly IDictionary<CacheKey, Account> accounts;
        readonly ILockPolicy lockPolicy;
    }
}
