/*
 * Builds the license usage snapshot that gets sent. It reads licenses once from the config store
 * and passes that set to the trial service for caching. It then converts each license, summing
 * whitelisted usage when usage records exist for its audited system. Next it asks the same trial
 * service for trials still due to be sent. Finally it adds the distinct audited system ids found
 * in the containers and the custom instance identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
using EllaVan.ChangeReporterConfigurator;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    internal sealed class LicenseConfigurationReader : ILicenseConfigurationReader
    {
        private readonly IConfigStoreService _configManager;
        private readonly IMspAuditCoreConfigurationReader _auditCoreConfigurationReader;
        private readonly ITrialLicensesService _trialLicensesService;
        /// <summary>
        /// Trial window: a trial qualifies when its expiration minus today's midnight is under two
        /// days, so one expiring tomorrow at 23:00 (1d23h) qualifies, one at today+3 days does not,
        /// and already expired ones (negative difference) also qualify.
        /// </summary>
        private static readonly TimeSpan TrialValidTime = TimeSpan.FromDays(2);

        public LicenseConfigurationReader(
            IConfigStoreService configManager,
            IMspAuditCoreConfigurationReader auditCoreConfigurationReader,
            ITrialLicensesService trialLicensesService)
        {
            _configManager = configManager;
            _auditCoreConfigurationReader = auditCoreConfigurationReader;
            _trialLicensesService = trialLicensesService;
        }

        /// <summary>
        /// Each call rereads the store and recaches trials, so the result reflects the store at
        /// call time.
        /// </summary>
        public LicenseUsageConfiguration GetConfiguration()
        {
            var licenses = Read();

            // Caching runs before GetTrials, which reads trials back from the same service.
            _trialLicensesService.CacheTrialLicenses(licenses);

            var licenseInformation = Convert(licenses);
            var trialInformation = GetTrials();
            var systemApplications = GetAuditedSystemApplications();
            var customInstanceIdentifier = GetCustomInstanceIdentifier();

            var overall = new LicenseUsageConfiguration(
                licenseInformation,
                systemApplications,
                trialInformation,
                customInstanceIdentifier);

            return overall;
        }

        /// <summary>
        /// Of the usage records, only those whose counter is whitelisted for this license's audited
        /// system count. For example, counter A (LicenseCount 5, ExcludedCount 1) whitelisted and B
        /// (3, 0) not gives UsedLicenses 5 and ServiceAccountCount 1. No matching records gives 0
        /// for both.
        /// </summary>
        private static LicenseUsageInformation ProvideActualLicenseCount(LicenseInfo license, IEnumerable<LicenseUsageInfo> licenseUsages)
        {
            // Materialized so the two sums below enumerate the filtered records once instead of
            // re-running the filter.
            var validLicenseUsages = licenseUsages.Where(licenseUsage => IsLicenseWhitelisted(license, licenseUsage)).ToArray();

            var usedLicense = validLicenseUsages.Sum((licenseUsage) => licenseUsage.LicenseCount);
            var accountsCount = validLicenseUsages.Sum((licenseUsage) => licenseUsage.ExcludedCount);
            var convertedLicense = ConvertLicense(license);
            convertedLicense.UsedLicenses = usedLicense;
            convertedLicense.ServiceAccountCount = accountsCount;

            return convertedLicense;
        }

        /// <summary>
        /// The whitelist key is the license's audited system, not anything on the usage record;
        /// only the counter name comes from the record.
        /// </summary>
        private static bool IsLicenseWhitelisted(LicenseInfo license, LicenseUsageInfo licenseUsage)
        {
            return LicenseCounterWhiteListService.IsWhiteListContainLicenseCounter(
                license.AuditedSystem,
                 licenseUsage.CounterName);
        }

        /// <summary>
        /// Copies the static license fields; LicenseName is taken from CompanyName, and the usage
        /// fields are left at their defaults for the caller to fill.
        /// </summary>
        private static LicenseUsageInformation ConvertLicense(LicenseInfo license)
        {
            var licenseUsageInformation = new LicenseUsageInformation();
            licenseUsageInformation.AuditedSystemGuid = license.AuditedSystem;
            licenseUsageInformation.LicenseName = license.CompanyName;
            licenseUsageInformation.LicenseType = LicenseTypeConvertor.ConvertTo(license.Type);
            licenseUsageInformation.LicenseCount = license.LicenseCount;
            licenseUsageInformation.LicenseExpirationDate = license.ExpirationDate;
            licenseUsageInformation.MaintenanceExpirationDate = license.MaintenanceExpirationDate;
            licenseUsageInformation.IssuedAt = license.IssuedAt;

            return licenseUsageInformation;
        }

        private IReadOnlyCollection<LicenseInfo> Read()
        {
            // The array is shared by the trial cache and Convert, so the store is read once per
            // GetConfiguration.
            return _configManager.GetLicensesService().ReadLicenseCounterStore().ToArray();
        }

        private IReadOnlyCollection<LicenseUsageInformation> Convert(IEnumerable<LicenseInfo> licenses)
        {
            return licenses.Select(ConvertOrCalculateUsedLicenses).ToArray();
        }

        private IReadOnlyCollection<TrialLicenseInformation> GetTrials()
        {
            var trials = _trialLicensesService.GetTrialLicenses();
            var sentCounterNames = _trialLicensesService.GetSentLicenseCounterNames();
            // A trial is kept only if its counter name has not been recorded as sent and it falls
            // inside TrialValidTime.
            var shouldLicenseSending = trials
                .Where((trial) => !sentCounterNames.Contains(trial.CounterName))
                .Where(trial => trial.LicenseExpirationDate - DateTime.Today < TrialValidTime);

            return shouldLicenseSending.ToArray();
        }

        private IReadOnlyCollection<AuditedSystemApplication> GetAuditedSystemApplications()
        {
            var containers = _configManager.GetContainerService().Read();
            var systems = containers.SelectMany((container) => container.AuditedSystems);

            // Distinct works on the string form of the id, so a system listed in several
            // containers yields one application entry.
            var identifiers = systems.Select((system) => system.Id.ToString()).Distinct();

            return identifiers.Select((identifier) => new AuditedSystemApplication
            {
                Identifier = identifier
            }).ToArray();
        }

        private string GetCustomInstanceIdentifier()
        {
            var identifier = _auditCoreConfigurationReader.ReadCustomInstanceIdentifier();
            return identifier;
        }

        /// <summary>
        /// Without usage records the license is reported with its default usage fields rather than
        /// a computed count.
        /// </summary>
        private LicenseUsageInformation ConvertOrCalculateUsedLicenses(LicenseInfo license)
        {
            if (TryGetLicenseUsage(license.AuditedSystem, out var licenseUsage))
            {
                var actualLicenseCount = ProvideActualLicenseCount(license, licenseUsage);
                return actualLicenseCount;
            }
            else
            {
                return ConvertLicense(license);
            }
        }

        private bool TryGetLicenseUsage(Guid auditedSystem, out IEnumerable<LicenseUsageInfo> licenseUsage)
        {
            return _configManager.GetLicensesService().TryRead(auditedSystem, out licenseUsage);
        }
    }
}
