/*
 * Builds the connection creator for interactive callers. The settings are fixed at three minutes
 * and two seconds, and the last argument depends on whether the auth cache is used.
 */
using System;
using Ellavan.Common.AzureApi;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class ConnectionCreatorUtils
    {
        /// <summary>
        /// Passed as the interval when caching is off, in place of the 60 used when caching is on.
        /// </summary>
        public const int NoCacheAuthInterval = 3579;

        public static IConnectionCreator GetGUIConnectionCreator(
            bool useAuthCache,
            Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig)
        {
            // These settings are the same in both branches, and only the third constructor
            // argument differs.
            CloudConnectionSettings settings = new CloudConnectionSettings(
                new TimeSpan?(TimeSpan.FromMinutes(3.0)), 
                new TimeSpan?(TimeSpan.FromSeconds(2.0))
                );

            if (useAuthCache == false)
                return new ConnectionCreator(apiEndpointConfig, settings, NoCacheAuthInterval);
            return new ConnectionCreator(apiEndpointConfig, settings, 60);
        }
    }
}
