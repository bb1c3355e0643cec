/*
 * Mutable record for one license of an audited system identified by a GUID. It holds the license
 * type and name, the licensed and used counts, the service account count, the issue date, and the
 * license and maintenance expiry dates.
 */
using System;

#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models
{
    sealed class LicenseUsageInformation
    {
        /// <summary>
        /// Until a setter is called, the GUID is Guid.Empty, the counts are zero and the dates are
        /// DateTime.MinValue. The two strings start empty, so an unset record never holds a null
        /// string.
        /// </summary>
        Guid auditedSystemGuid;
        int licenseCount;
        DateTime licenseExpirationDate;
        DateTime maintenanceExpirationDate;
        int usedLicenses;
        int serviceAccountCount;
        DateTime issuedAt;
        string licenseType = String.Empty;
        string licenseName = String.Empty;

        public Guid AuditedSystemGuid
        {
            get => auditedSystemGuid;
            set => auditedSystemGuid = value;
        }

        public String LicenseType
        {
            get => licenseType;
            set => licenseType = value;
        }

        public String LicenseName
        {
            get => licenseName;
            set => licenseName = value;
        }

        public int LicenseCount
        {
            get => licenseCount;
            set => licenseCount = value;
        }

        public DateTime LicenseExpirationDate
        {
            get => licenseExpirationDate;
            set => licenseExpirationDate = value;
        }

        public DateTime MaintenanceExpirationDate
        {
            get => maintenanceExpirationDate;
            set => maintenanceExpirationDate = value;
        }

        /// <summary>
        /// The setters accept any value, including negatives. Nothing keeps UsedLicenses within
        /// LicenseCount.
        /// </summary>
        public int UsedLicenses
        {
            get => usedLicenses;
            set => usedLicenses = value;
        }

        public int ServiceAccountCount
        {
            get => serviceAccountCount;
            set => serviceAccountCount = value;
        }

        public DateTime IssuedAt
        {
            get => issuedAt;
            set => issuedAt = value;
        }
    }
}
