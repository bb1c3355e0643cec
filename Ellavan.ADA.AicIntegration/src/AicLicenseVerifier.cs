/*
 * Checks a fixed application integration license id and, when the check fails, traces it and
 * passes a failure record with the expiration message to MessageThrottling. The constructor takes
 * the AIC settings directory from AicRepository and gives it, with a fixed throttling source id
 * and a system-health notifier, to MessageThrottling. Validate returns the license check result
 * whether or not a record was passed on.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Licensing;
using Ellavan.ADA.Common.Logging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using LicenseUsageManager = Ellavan.ADA.Common.Licensing.LicenseUsageManager;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Application integration license verifier
    /// </summary>
    public class AicLicenseVerifier : IAicLicenseVerifier
    {
        private readonly MessageThrottling _messageThrottling;

        /// <summary>
        /// Initializes license verifier by settings
        /// </summary>
        public AicLicenseVerifier(AuditArchiveSettings settings)
        {
            var settingsFilesDirPath = AicRepository.GetAicSettingsPath(settings);

            // Field initializers run before the constructor body, so the source id and notifier
            // declared further down are already set here.
            _messageThrottling = new MessageThrottling(settingsFilesDirPath, aic_INTEGRATION_LICENSE_THROTTLING_SOURCE, licenseVerificationEventThrottlingNotifier);
        }

        private string LicenseExpirationMessage()
        {
            return LicenseUsageManager.GetLicenseExpiredMessage(aic_INTEGRATION_LICENSE_ID, @"Application integration");
        }

        private MessageThrottling MessageThrottlingManager => _messageThrottling;

        /// <summary>
        /// Verifies application integration license
        /// </summary>
        public bool Validate()
        {
            bool success = licenseVerifier.CheckLicense(aic_INTEGRATION_LICENSE_ID);
            if (!success)
            {
                Trace.TraceInformation(@"Application integration license is not valid");
                string message = LicenseExpirationMessage();
                // Every failed Validate call hands a record to the throttling manager rather than
                // to the notifier directly.
                MessageThrottlingManager.ProcessEvent(CreateThrottlingEvent(message));
            }
            return success;        
        }

        private static readonly Guid aic_INTEGRATION_LICENSE_ID = new Guid(@"{14359042-6C3C-44E7-BD3B-038AABE64722}");
        private readonly Guid aic_INTEGRATION_LICENSE_THROTTLING_SOURCE = new Guid(@"{8C55A127-8F0F-41A4-8AC1-4B947666D8E5}");
        private readonly SystemHealthEventThrottlingNotifier licenseVerificationEventThrottlingNotifier = new SystemHealthEventThrottlingNotifier(Common.Resources.ADCR_RESOURCES.AD_SYSTEM_HEALTH_SOURCE);

        /// <summary>
        /// The record has Failure status, no query and the ActiveDirectory provider name as its
        /// report type.
        /// </summary>
        private static ServiceRecord CreateThrottlingEvent(string record)
        {
            string message = record;
            string resultQuery = null;
            Status result = Status.Failure;
            string eventReport = ChangeProviderType.ActiveDirectory.ToString();
            var serviceRecord = new ServiceRecord(message, resultQuery, result, eventReport);
            return serviceRecord;
        }

        /// <summary>
        /// Each verifier creates its own LicenseVerifier; Validate calls CheckLicense on it each
        /// time.
        /// </summary>
        private readonly LicenseVerifier licenseVerifier = new LicenseVerifier();
    }
}
