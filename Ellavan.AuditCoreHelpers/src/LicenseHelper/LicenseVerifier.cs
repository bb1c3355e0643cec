using System;
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.AuditCoreHelpers.LicenseHelper
{
    /// <summary>
    /// Checks the licences stored on the configuration server before a collector, a container run
    /// or a tool goes on.
    /// </summary>
    public class LicenseVerifier
    {
        /// <summary>
        /// True only when a licence for the id is stored, has not expired and is not unavailable.
        /// A missing licence gives false; a failure to read the store is thrown.
        /// </summary>
        public bool CheckLicense(Guid auditedSystemId)
        {
            ILicenseInfo licenseInfo = LicenseManager.ReadLicenseInfo(auditedSystemId);
            if (licenseInfo == null)
            {
                Trace.TraceWarning("LicenseVerifier: no license is found for {0}", auditedSystemId);
                return false;
            }

            if (LicenseUtils.IsExpired(licenseInfo))
            {
                Trace.TraceWarning("LicenseVerifier: the license for {0} has expired", auditedSystemId);
                return false;
            }

            if (LicenseUtils.IsUnavailable(licenseInfo))
            {
                Trace.TraceWarning("LicenseVerifier: the license for {0} is unavailable", auditedSystemId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whether any stored licence is out of compliance. Errors are traced and read as false, so
        /// a report is still sent.
        /// </summary>
        public bool IsOutOfComplianceSafe()
        {
            try
            {
                using (IACNode licensesNode = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(Constants.LicensesNodePath))
                {
                    return licensesNode != null && LicenseUtils.IsOutOfCompliance(licensesNode);
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError("LicenseVerifier: unable to check license compliance: {0}", exception);
                return false;
            }
        }
    }
}
