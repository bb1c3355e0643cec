using System;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Sit.Config;

static class CommonConfigurationDefaults
{
    /// <summary>
    /// Built once and shared: every caller of Pattern gets this same instance. The certificate
    /// locations and remote storage are null. Usage statistics start disabled, with a seven-day
    /// period, and Teams metrics are pseudonymized.
    /// </summary>
    private static readonly CommonConfiguration defaultCfg = new CommonConfiguration(lockStatus: LockStatus.None,
        certificateLocations: null,
        new Timeouts(dbCommand: TimeSpan.FromSeconds(10),
            powerBIQuery: TimeSpan.FromHours(3),
            pagingRead: TimeSpan.FromDays(1),
            pagingWrite: TimeSpan.FromDays(3),
            proxyServer: TimeSpan.FromSeconds(10)),
        remoteStorage: null, 
        new RiskAssessmentConfiguration(new RiskAssessmentProxySettings(10, 60, 60, 60)),
        new UsageStatisticsConfiguration(false, TimeSpan.FromDays(7), UsageStatisticsConfiguration.TeamsMetrics.Pseudonymize));

    public static CommonConfiguration Pattern => defaultCfg;
}
