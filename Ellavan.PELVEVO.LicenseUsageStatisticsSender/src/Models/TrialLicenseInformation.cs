/*
 * Mutable record for one trial license: a counter name, the GUID of the audited system, an expiry
 * date and a license name. The strings start empty, and the GUID and date keep their default
 * values until set.
 */
using System;

#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models
{
    sealed class TrialLicenseInformation
    {
        string counterName = String.Empty;
        Guid auditedSystemGuid;
        DateTime licenseExpirationDate;
        string licenseName = String.Empty;

        public String CounterName
        {
            get => counterName;
            set => counterName = value;
        }

        public Guid AuditedSystemGuid
        {
            get => auditedSystemGuid;
            set => auditedSystemGuid = value;
        }

        public DateTime LicenseExpirationDate
        {
            get => licenseExpirationDate;
            set => licenseExpirationDate = value;
        }

        public String LicenseName
        {
            get => licenseName;
            set => licenseName = value;
        }
    }
}
