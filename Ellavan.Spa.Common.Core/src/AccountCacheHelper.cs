/*
 * Extension methods that let callers pass a HostItemKey instead of its two strings; each unpacks
 * ContainerId and ItemValue and forwards to the matching IAccountCache method.
 */
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core
{
    public static class AccountCacheHelper
    {
        /// <summary>
        /// Maps to SetAccount, so an existing entry for the key is handled however SetAccount
        /// handles it.
        /// </summary>
        public static void AddAccount(this IAccountCache source, HostItemKey hostKey, Account account)
            => source.SetAccount(hostKey.ContainerId, hostKey.ItemValue, account);

        public static bool RemoveAccount(this IAccountCache source, HostItemKey hostKey)
            => source.RemoveAccount(hostKey.ContainerId, hostKey.ItemValue);

        public static Account TryGetAccount(this IAccountCache source, HostItemKey hostKey)
            => source.TryGetAccount(hostKey.ContainerId, hostKey.ItemValue);
    }
}
