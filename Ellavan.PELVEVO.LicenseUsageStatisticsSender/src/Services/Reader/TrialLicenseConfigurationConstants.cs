namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    /// <summary>
    /// Where TrialLicenseService keeps its two records in the configuration store: the trial
    /// licences waiting to be sent and the ones already sent, one child per licence counter.
    /// </summary>
    internal static class TrialLicenseConfigurationConstants
    {
        public const string CachedTrialLicensesUsageKeyPath = @"\LicenseUsageStatistics\CachedTrialLicenses";
        public const string SentTrialLicensesUsageKeyPath = @"\LicenseUsageStatistics\SentTrialLicenses";
        public const string CounterNodeClass = "TrialLicenseCounter";
        public const string ExpiredDateKeyName = "ExpiredDate";
        public const string AuditedSystemAttName = "AuditedSystem";
        public const string LicenseCompanyNameAttName = "LicenseCompanyName";
    }
}
