// Part of the change-reporter SDK, written from its callers (092 QuickReportUserControl,
// SessionUserControl), in the sessioninterfaces namespace they import; it stands in ADCRLib beside the
// licence helper it asks (sessioninterfaces can't see the store's licence counters). Nothing here makes
// or accepts a key.
namespace sessioninterfaces
{
    public static class FullVersionChecker
    {
        /// <summary>True only when the provider holds a full (not a trial) licence in the store.</summary>
        public static bool MBProividerFullVersion(eSessionProvider provider)
        {
            bool isTrial = false;
            return ADCRLib.Providers.LicenseHelperNMC.IsThisProviderLicensed(provider, ref isTrial) == LicenseType.Full;
        }
    }
}
