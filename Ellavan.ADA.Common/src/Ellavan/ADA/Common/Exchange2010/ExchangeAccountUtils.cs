namespace Ellavan.ADA.Common.Exchange2010
{
    using System;
    using System.Collections.Generic;
    using Ellavan.ADA.Common.Configurations;
    using Ellavan.ADA.Common.EllavanLists;
    using Ellavan.Common.Services;

    /// <summary>
    /// Static cache of machine-account names for mail servers, filled once per process from the
    /// first domain queried; later calls with other domains reuse the same set.
    /// </summary>
    public class ExchangeAccountUtils
    {
        private static readonly Dictionary<string, IOmitContainer> AALContainersMap = new Dictionary<string, IOmitContainer>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> _exchangeAccounts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static bool _inited = false;

        /// <summary>
        /// Checks if user who produces change is Exchange 2010 service account.
        /// </summary>
        /// <param name="domainName"> Domain to be checked. </param>
        /// <param name="accountName"> Username of user to check. </param>
        /// <returns> True if account is an Exchange server computer account. </returns>
        public static bool IsExchangeAccount(string domainName, string accountName)
        {
            ThrowHelper.ThrowIfNullOrEmpty(domainName, "domainName");
            ThrowHelper.ThrowIfNullOrEmpty(accountName, "accountName");

            var account = new Account(accountName);
            if (account.Format == AccountFormat.DownLevelLogon)
            {
                lock (_exchangeAccounts)
                {
                    if (!_inited)
                    {
                        try
                        {
                            var servers = Singleton<ExchangeConfiguration>.Instance.GetForestExchangeServersNames(
                                domainName,
                                new Exchange2010Filter());
                            foreach (var fqdn in servers)
                                _exchangeAccounts.Add(string.Format("{0}$", fqdn));
                        }
                        catch (Exception exc)
                        {
                            System.Diagnostics.Trace.TraceError(
                                "[ExchangeAccountUtils. IsExchangeAccount] A critical problem occured during seeking servers within domain {0}: {1}.\nPossibly it can affect EllaVan processing and Exchange discovery to be cancelled. \nPlease check if Exchange is really installed. If have been possibility change the domain controller - it is also strongly recommeneded!",
                                domainName, exc);
                        }

                        // Set even after a failed lookup, so the server list is tried only once;
                        // after a failure every account is reported as not a mail-server account
                        // for the life of the process.
                        _inited = true;
                    }
                }
            }

            // Read outside the lock; the set only changes once, while the first caller holds the
            // lock.
            return _exchangeAccounts.Contains(account.UserName);
        }

        /// <summary> Gets info if change can be ignored.</summary>
        /// <param name="domainName"> Domain name for checking. </param>
        /// <param name="accountName"> User name that make change. </param>
        /// <param name="objectTypeOrPropertyName"> Type of changed object or its property name. </param>
        /// <returns> True if is Exchange change. </returns>
        public static bool IsExchangeChange(string domainName, string accountName, string objectTypeOrPropertyName)
        {
            ThrowHelper.ThrowIfNullOrEmpty(domainName, "domainName");
            ThrowHelper.ThrowIfNullOrEmpty(accountName, "accountName");
            ThrowHelper.ThrowIfNullOrEmpty(objectTypeOrPropertyName, "objectTypeOrPropertyName");
            var aalContainer = GetAALContainerByDomainAndCache(domainName);

            return IsExchangeAccount(domainName, accountName) && !aalContainer.Contains(objectTypeOrPropertyName);
        }

        /// <summary> Gets info if change can be ignored.</summary>
        /// <param name="domainName"> Domain name for checking. </param>
        /// <param name="accountName"> User name that make change. </param>
        /// <param name="objectType"> Changed object type. </param>
        /// <param name="propertyName"> Changed object property name. </param>
        /// <returns> True if is Exchange change. </returns>
        public static bool IsExchangeChange(string domainName, string accountName, string objectType, string propertyName)
        {
            ThrowHelper.ThrowIfNullOrEmpty(domainName, "domainName");
            ThrowHelper.ThrowIfNullOrEmpty(accountName, "accountName");
            ThrowHelper.ThrowIfNullOrEmpty(objectType, "objectType");
            ThrowHelper.ThrowIfNullOrEmpty(propertyName, "propertyName");

            IOmitContainer aalContainer = GetAALContainerByDomainAndCache(domainName);
            return IsExchangeAccount(domainName, accountName) && !aalContainer.Contains(objectType) && !aalContainer.Contains(propertyName);
        }

        /// <summary>
        /// Cache with one list container per domain, matched case-insensitively; every read and
        /// write of the map is made under its lock.
        /// </summary>
        private static IOmitContainer GetAALContainerByDomainAndCache(string domainName)
        {
            lock(AALContainersMap)
            {
                if (!AALContainersMap.ContainsKey(domainName))
                {
                    ListContainersLoader aalLoader = new ListContainersLoader(domainName, null);
                    AALContainersMap[domainName] = aalLoader.AALUnomitAccountContainer();
                }

                return AALContainersMap[domainName];
            }
        }
    }
}
