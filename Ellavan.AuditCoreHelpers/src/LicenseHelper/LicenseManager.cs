using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.AuditCoreHelpers.LicenseHelper
{
    /// <summary>
    /// The licence of one audited system (or module), as the product's licensing stored it under
    /// the licences node of the configuration server. It is read once, when the manager is made.
    /// No licence record for the id counts as an expired licence of no known type.
    /// </summary>
    public class LicenseManager
    {
        private readonly ILicenseInfo licenseInfo;

        public LicenseManager(Guid auditedSystemId)
        {
            licenseInfo = ReadLicenseInfo(auditedSystemId);
        }

        public bool Trial => licenseInfo != null && LicenseUtils.IsEvaluation(licenseInfo);

        public bool Freeware => licenseInfo != null && LicenseUtils.IsFreeware(licenseInfo);

        public bool Expired => licenseInfo == null || LicenseUtils.IsExpired(licenseInfo);

        /// <summary>
        /// Whole days to the expiry date (negative once past it); int.MaxValue for a licence with no
        /// expiry date, 0 when there is no licence.
        /// </summary>
        public int GetDaysLeft
        {
            get
            {
                if (licenseInfo == null)
                {
                    return 0;
                }

                TimeSpan? daysLeft = LicenseUtils.DaysLeft(licenseInfo);
                return daysLeft?.Days ?? int.MaxValue;
            }
        }

        /// <summary>
        /// The stored licence type; <see cref="LicenseType.Unavaliable"/> when there is no licence.
        /// </summary>
        public string Type => licenseInfo != null ? licenseInfo.Type : LicenseType.Unavaliable.ToString();

        /// <summary>
        /// Returns null when the store holds no licences node or no licence for the id; any other
        /// failure of the store or of the record is thrown.
        /// </summary>
        internal static ILicenseInfo ReadLicenseInfo(Guid auditedSystemId)
        {
            using (IACNode licensesNode = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(Constants.LicensesNodePath))
            {
                if (licensesNode == null)
                {
                    return null;
                }

                try
                {
                    return LicenseUtils.GetLicenseInfo(licensesNode, auditedSystemId.ToString());
                }
                catch (KeyNotFoundException)
                {
                    return null;
                }
            }
        }
    }
}
