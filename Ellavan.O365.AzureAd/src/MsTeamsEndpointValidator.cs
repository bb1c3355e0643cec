/*
 * Reads the API endpoint configuration for a scope and passes it to a notification manager, which
 * writes under the Teams settings path. Any exception is traced and swallowed, so callers carry on
 * even when the config cannot be processed.
 */
using System;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.CloudServices;

namespace Ellavan.O365.AzureAd
{
    public class MsTeamsEndpointValidator
    {
        public static void CheckEndpointConfig(AzureAdSettings settings)
        {
            try
            {
                // The two path managers take the same values in opposite order: scope id first
                // here, archive path first for the Teams manager below.
                var pathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);

                var teamsPathManager = new RepositoryTeamsPathManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath, settings.ScopeSettings.Id);

                var customEndpointConfigNotificationManager = new CustomEndpointConfigNotificationManager(teamsPathManager.GetSettingsPath(), AzureAdResources.CollectorResources.TeamsEventSource, settings.ScopeSettings.Id);

                // The config is read from the general repository's audit-system path, not from the
                // Teams path.
                var apiEndpointConfig = ApiEndpointConfigFactory.Create(pathManager.GetAuditSystemPath(), settings.ScopeSettings.Id);

                customEndpointConfigNotificationManager.ProcessEndpoint(apiEndpointConfig);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(@"Failed to process custom api endpoint: {0}", ex);
            }
        }
    }
}
