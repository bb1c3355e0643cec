/*
 * Contract for keeping track of trial licenses between runs: current trial licenses can be cached
 * and read back as trial license records, and records already sent can be saved or removed,
 * depending on whether they are still unexpired.
 */
using System.Collections.Generic;

using EllaVan.ChangeReporterConfigurator;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    internal interface ITrialLicensesService
    {
        void CacheTrialLicenses(IReadOnlyCollection<LicenseInfo> currentTrialLicenses);

        IEnumerable<TrialLicenseInformation> GetTrialLicenses();

        IReadOnlyCollection<string> GetSentLicenseCounterNames();

        void SaveNotExpiredSentTrialLicenses(IEnumerable<TrialLicenseInformation> licenseInformationList);

        void RemoveSentCachedTrialLicenses(IEnumerable<TrialLicenseInformation> sentCachedTrialLicenses);
    }
}
