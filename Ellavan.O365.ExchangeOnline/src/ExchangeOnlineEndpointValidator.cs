/*
 * Runs the custom endpoint configuration check for one Exchange Online scope. It builds the
 * scope's paths from its settings, creates an endpoint configuration for the collector path and
 * passes it to a notification manager. Any exception is traced and swallowed, so a failed check
 * never stops the caller.
 */
using System;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.CloudServices;
using Ellavan.O365.ExchangeOnlineResources;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeOnline
{
    public class ExchangeOnlineEndpointValidator
    {
        public static void CheckEndpointConfig(ExchangeOnlineSettings settings)
        {
            try
            {
                string eventSource = CollectorResources.EventSource;
                // One path manager supplies both the base managed object path for notifications
                // and the collector path for the endpoint configuration.
                RepositoryPathManager pathManager = new RepositoryPathManager(
                    settings.ScopeSettings.Id,
                    settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                CustomEndpointConfigNotificationManager notificationManager =
                    new CustomEndpointConfigNotificationManager(pathManager.GetBaseManagedObjectPath(),
                        eventSource, settings.ScopeSettings.Id);
                ApiEndpointConfig apiEndpointConfig =
                    ApiEndpointConfigFactory.Create(pathManager.GetCollectorPath(), settings.ScopeSettings.Id);
                notificationManager.ProcessEndpoint(apiEndpointConfig);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception occured during endpoint check process. Error: {0}", ex);
            }
        }
    }
}
