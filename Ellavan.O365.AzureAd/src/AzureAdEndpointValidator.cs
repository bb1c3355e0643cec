/*
 * Builds the scope's API endpoint configuration from its audit-system path. It passes that
 * configuration to a CustomEndpointConfigNotificationManager, which works on the managed object's
 * base path with the collector's event source. Any exception, including one from a null settings
 * member, is traced and swallowed, so callers continue whatever the outcome.
 */
using Ellavan.AuditCoreHelpers.SettingsModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.CloudServices;
using System;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdEndpointValidator
    {
        public static void CheckEndpointConfig(AzureAdSettings settings)
        {
            try
            {
                // The mapper is passed as null, matching the two-argument GetSettings overload.
                var pathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath, null);
                var eventSource = CollectorResources.EventSource;
                var manager = new CustomEndpointConfigNotificationManager(pathManager.GetBaseManagedObjectPath(), eventSource, settings.ScopeSettings.Id);
                ApiEndpointConfig endpointConfig = ApiEndpointConfigFactory.Create(pathManager.GetAuditSystemPath(), settings.ScopeSettings.Id);
                manager.ProcessEndpoint(endpointConfig);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Failed to get national cloud endpoints, reason: {0}", ex);
            }
        }
    }
}
