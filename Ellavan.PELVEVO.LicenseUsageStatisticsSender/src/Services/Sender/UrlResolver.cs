/*
 * Returns the sending URL from configuration. It falls back to LicenseSendUrl.Url when the value
 * is missing, empty, or not a well-formed absolute URI, so a relative value such as "/stats" is
 * never used.
 */
using System;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    internal sealed class UrlResolver : IUrlResolver
    {
        private readonly IConfigurationAccessor _configurationAccessor;

        public UrlResolver(IConfigurationAccessor configurationAccessor)
        {
            _configurationAccessor = configurationAccessor;
        }

        public string GetUrlString()
        {
            if (!_configurationAccessor.TryGetValue<string>(RegistryValueNames.SendingUrl,
                    out var url))
            {
                return LicenseSendUrl.Url;
            }

            if (string.IsNullOrEmpty(url))
            {
                return LicenseSendUrl.Url;
            }

            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return LicenseSendUrl.Url;
            }

            return url;
        }
    }
}
