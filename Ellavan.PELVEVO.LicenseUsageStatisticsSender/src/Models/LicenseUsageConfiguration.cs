/*
 * Immutable snapshot that groups license usage records, active applications, trial license records
 * and an instance identifier. The constructor stores the references it is given, and the
 * properties return them unchanged.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models
{
    sealed class LicenseUsageConfiguration
    {
        readonly IReadOnlyCollection<LicenseUsageInformation> licensesUsageInformation;
        readonly IReadOnlyCollection<AuditedSystemApplication> activeApplications;
        readonly IReadOnlyCollection<TrialLicenseInformation> trialLicensesInformation;
        readonly string customInstanceIdentifier;

        /// <summary>
        /// No argument is checked for null. The collections are stored without copying, so if a
        /// caller passes a mutable list, changes made through that list later show through these
        /// properties.
        /// </summary>
        public LicenseUsageConfiguration(
            IReadOnlyCollection<LicenseUsageInformation> licensesUsageInformation, IReadOnlyCollection<AuditedSystemApplication> activeApplications, IReadOnlyCollection<TrialLicenseInformation> trialLicensesInformation, string customInstanceIdentifier )
        {
            this.licensesUsageInformation = licensesUsageInformation;
            this.activeApplications = activeApplications;
            this.trialLicensesInformation = trialLicensesInformation;
            this.customInstanceIdentifier = customInstanceIdentifier;
        }

        public IReadOnlyCollection<LicenseUsageInformation> LicensesUsageInformation => licensesUsageInformation;

        public IReadOnlyCollection<AuditedSystemApplication> ActiveApplications => activeApplications;

        public IReadOnlyCollection<TrialLicenseInformation> TrialLicensesInformation => trialLicensesInformation;

        public String CustomInstanceIdentifier => customInstanceIdentifier;
    }
}
