/*
 * Runs the state-in-time snapshot synchronization for the Azure AD audited system, bracketed by
 * trace messages. The shared synchronizer receives a factory that builds a snapshot service only
 * when both reporting and state-in-time are enabled in the configuration it is given.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

namespace Ellavan.O365.AzureAd.StateInTime
{
    class AuditCoreSnapshotSync
    {
        public static void Synchronize(CommonContainerConfiguration configuration)
        {
            Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> snapshotServiceFactory = config =>
            {
                if (config.ReportingSettings.Enabled && config.AuditSystemSettings.StateInTimeSettings.Enabled)
                {
                    Func<CommonContainerConfiguration, AzureDatabaseManager> dbManagerCreator = x => new AzureDatabaseManager(x);

                    return new AuditDatabaseSnapshotService(dbManagerCreator);
                }
                
                // If either setting is off, the factory yields null instead of a service.
                return null;
            };

            Trace.TraceInformation("Start synchronizing of azure ad snapshots.");
            SitConfigurationSync.Synchronize(configuration, AzureAdConfigurationProvider.AzureAdAuditedSystemGuid,
               snapshotServiceFactory);
            Trace.TraceInformation("Done synchronizing of azure ad snapshots.");
        }
    }
}
