/*
 * Builds a collect configuration for one item by copying values out of the item's own settings and
 * the shared common configuration. Convert calls five static helpers, and each helper fills one
 * section. No helper depends on another's result and no state is kept between calls, so their
 * order does not matter. Only the connection and statistics sections read the common
 * configuration. The connection section also uses the account type to decide which credential
 * fields are filled. Most values are copied one to one under new names; the retry factor is
 * rescaled and a few integers are cast to enums.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.Sit.Config;
using Account = Ellavan.Spa.Common.Sit.Config.Account;
using System;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    internal class ItemConfigurationConverter : IConverter<ItemConfiguration, CommonConfiguration, CollectConfiguration>
    {
        /// <summary>
        /// A new result is built on each call and the inputs are only read. from, its nested
        /// settings objects and by.UsageStatisticsConfiguration must be non-null, since they are
        /// dereferenced directly.
        /// </summary>
        public CollectConfiguration Convert(ItemConfiguration from, CommonConfiguration by)
        {
            var to = new CollectConfiguration();

            to.ConnectInfo = GetConnectInfo(from, by);
            to.RequestConfiguration = GetRequestConfiguration(from);
            to.SitConfiguration = GetSitConfiguration(from);
            to.MembershipConfiguration = GetMembershipConfiguration(from);
            to.StatisticsConfiguration = GetStatisticsConfiguration(by);

            return to;
        }

        private static MembershipConfiguration GetMembershipConfiguration(ItemConfiguration from)
        {
            // ThreadCount becomes MaxThreads and RowLimit becomes PageSize; the three timeout
            // values keep their names.
            return new MembershipConfiguration
            {
                MaxThreads = from.ResolveAdSettings.ThreadCount,
                PageSize = from.ResolveAdSettings.RowLimit,
                RequestTimeout = from.ResolveAdSettings.RequestTimeout,
                MinGapBeforeExpiration = from.ResolveAdSettings.MinGapBeforeExpiration,
                SimpleRequestTimeout = from.ResolveAdSettings.SimpleRequestTimeout
            };
        }

        private static StatisticsConfiguration GetStatisticsConfiguration(CommonConfiguration from)
        {
            return new StatisticsConfiguration { EnabledTeamsMetrics = from.UsageStatisticsConfiguration.EnabledTeamsMetrics };
        }

        private static SitConfiguration GetSitConfiguration(ItemConfiguration from)
        {
            // AllFarm maps to AllTenant. The filter lists, sharing content types, omitted
            // locations and request modes are stored exactly as the external settings helpers
            // return them. SiteType is a plain cast of SiteCollectionType.
            return new SitConfiguration
            {
                AllTenant = from.AllFarm,
                CollectListItems = from.ItemCollectSettings.CollectListItems,
                ListItemsRowLimit = from.ItemCollectSettings.ListItemQueryRowLimit,
                ThreadsCount = from.ItemCollectSettings.ThreadCount,
                ExcludeSiteCollections = from.ItemCollectSettings.ExternalSettings.GetExcludedSiteCollections(),
                IncludeSiteCollections = from.ItemCollectSettings.ExternalSettings.GetIncludedSiteCollections(),
                IncludeSharingListContentTypes = from.ItemCollectSettings.ExternalSettings.GetIncludedSharingLinkContentTypes(),
                SiteType = (ScType)from.ItemCollectSettings.SiteCollectionType,
                OmitUrls = from.ItemCollectSettings.ExternalSettings.GetExcludedItemLocations(),
                ScRequestModes = from.ItemCollectSettings.ExternalSettings.GetScRequestModeSet()
            };
        }

        private static RequestConfiguration GetRequestConfiguration(ItemConfiguration from)
        {
            // Values copy across unchanged except RetryFactor, which is stored as thousandths: a
            // stored 1500 gives 1500 / 1000.0f = 1.5. The network and throttling retry settings
            // gain an Azure prefix.
            return new RequestConfiguration
            {
                AzureNetworkErrorDelay = from.RequestSettings.NetworkErrorDelay,
                AzureNetworkErrorRetryMaxCount = from.RequestSettings.NetworkErrorRetryMaxCount,
                AzureThrottlingErrorRetryMaxCount = from.RequestSettings.ThrottlingErrorRetryMaxCount,
                RequestDelay = from.RequestSettings.RequestDelay,
                RequestTimeout = from.RequestSettings.RequestTimeout,
                RetryFactor = from.RequestSettings.RetryFactor / 1000.0f,
                RetryCount = from.RequestSettings.RetryCount,
                RetryInterval = from.RequestSettings.RetryInterval,
                MaxResponseLength = from.RequestSettings.MaxResponseLength
            };
        }

        private static ConnectInfo GetConnectInfo(ItemConfiguration from, CommonConfiguration by)
        {
            // The account type, not the auth mode, decides which credential fields are set below.
            var authMode = ConvertAuthModeToAuthMode(from.ConnectionSettings.AuthMode);
            var caMode = ConvertAccountTypeToCommonAppMode(from.Account.AccountType);

            // With UserName, the account name and password fill UserName and Password. With
            // ClientSecret, from a DataProcessor account, the same two values become CaAppId and
            // CaClientSecret, and ItemValue becomes the tenant name. With Undef all five stay
            // null. CustomCertificates is null when the common list is null; otherwise each entry
            // keeps its key and copies only Serial and StoreName.
            return new ConnectInfo()
            {
                AdminUrl = from.ConnectionSettings.AdminUrl,
                Application = from.ConnectionSettings.Application,
                SPAppClientId = from.ConnectionSettings.SPAppClientId,
                SPAppClientSecret = from.ConnectionSettings.SPAppClientSecret,
                UserName = caMode == CommonAppMode.UserName ? from.Account.Name : null,
                Password = caMode == CommonAppMode.UserName ? from.Account.Password.ToSecureString() : null,
                CaAppId = caMode == CommonAppMode.ClientSecret ? from.Account.Name : null,
                CaClientSecret = caMode == CommonAppMode.ClientSecret ? from.Account.Password.ToSecureString() : null,
                CaTenantName = caMode == CommonAppMode.ClientSecret ? from.ItemValue : null,
                AuthMode = authMode,
                CaMode = caMode,
                CloudAppName = from.ConnectionSettings.CloudAppName,
                CloudAppId = from.ConnectionSettings.CloudAppId,
                NativeAppName = from.ConnectionSettings.NativeAppName,
                NativeAppId = from.ConnectionSettings.NativeAppId,
                CertAppId = from.CertificateSettings.CertAppId,
                CertAppName = from.CertificateSettings.CertAppName,
                CertExpired = from.CertificateSettings.CertExpired,
                CertExpiredGap = from.CertificateSettings.CertExpiredGap,
                CustomCertificates = by.CustomCertificates?.ToDictionary(x => x.Key, ex => new CertLocation
                {
                    Serial = ex.Value.Serial,
                    StoreName = ex.Value.StoreName
                })
            };
        }

        /// <summary>
        /// This is a plain numeric cast with no range check, so an integer without a matching
        /// AuthMode member is passed on as is.
        /// </summary>
        private static AuthMode ConvertAuthModeToAuthMode(int @from)
        {
            return (AuthMode)@from;
        }

        /// <summary>
        /// Only two account types map to a credential mode. Every other value yields Undef, which
        /// leaves all credential fields of ConnectInfo null.
        /// </summary>
        private static CommonAppMode ConvertAccountTypeToCommonAppMode(Account.Type from)
        {
            switch (from) {
                case Account.Type.UserName:
                    return CommonAppMode.UserName;
                case Account.Type.DataProcessor:
                    return CommonAppMode.ClientSecret;
                default:
                    return CommonAppMode.Undef;
            }
        }
    }
}
