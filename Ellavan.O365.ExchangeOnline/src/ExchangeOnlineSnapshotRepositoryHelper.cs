/*
 * Synchronizes the Exchange Online configuration container with the configuration server. It hands
 * the sync a factory that decides, for each configuration, whether a snapshot service is needed.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using System.Diagnostics;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;
    using Ellavan.O365.ExchangeOnline.StateInTime;
    using Ellavan.O365.ExchangeOnline.StateInTime.Synchronization;    

    public class ExchangeOnlineSnapshotRepositoryHelper
    {
        public static void Synchronize(
            CommonContainerConfiguration configuration)
        {
            // The factory returns a snapshot service only when both reporting and state-in-time
            // settings are enabled. Otherwise it returns null; for example, reporting on with
            // state-in-time off gives null.
            Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> factory = (com) =>
                {
                    if (com.ReportingSettings.Enabled)
                    {
                        if (com.AuditSystemSettings.StateInTimeSettings.Enabled)
                        {
                            // The service gets a factory rather than a manager, so no database
                            // manager is created here.
                            Func<CommonContainerConfiguration, ExchangeOnlineDatabaseManager>
                                dbManagerFactory =
                                    (conf) => new ExchangeOnlineDatabaseManager(conf);
                            return new AuditDatabaseSnapshotService(dbManagerFactory);
                        }
                    }

                    return null;
                };

            Trace.TraceInformation("Start synchronization of configuration container");

            SitConfigurationSync.Synchronize(
                configuration,
                ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid,
                factory);

            Trace.TraceInformation("Config server synchronization completed");
        }
    }
}
