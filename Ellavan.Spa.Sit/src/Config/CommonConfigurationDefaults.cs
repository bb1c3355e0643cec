using System;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Sit.Config;

static class CommonConfigurationDefaults
{
    /// <summary>
    /// Built once and shared: every caller of Pattern gets this same instance. The certificate
    /// locations and remote storage are null. Usage statistics start disabled, with a seven-day
    /// period, and no Teams metrics.
    /// </summary>
    // The values go by position to 143's CommonConfiguration and Timeouts (the argument names
    // the file gave, such as dbCommand or powerBIQuery, are not theirs; the O365 twin in 126 passes
    // the same five periods by position): refresh 10 s, clean caches 3 h, clean local storage 1 day,
    // clean remote storage 3 days, stop timeout 10 s. 143's LockStatus calls "none" NoLock, and its
    // TeamsMetrics has no pseudonymize flag; this on-premises product collects no Teams metrics.
    private static readonly CommonConfiguration defaultCfg = new CommonConfiguration(LockStatus.NoLock,
        null,
        new Timeouts(TimeSpan.FromSeconds(10),
            TimeSpan.FromHours(3),
            TimeSpan.FromDays(1),
            TimeSpan.FromDays(3),
            TimeSpan.FromSeconds(10)),
        null, 
        new RiskAssessmentConfiguration(new RiskAssessmentProxySettings(10, 60, 60, 60)),
        new UsageStatisticsConfiguration(false, TimeSpan.FromDays(7), UsageStatisticsConfiguration.TeamsMetrics.None));

    public static CommonConfiguration Pattern => defaultCfg;
}
