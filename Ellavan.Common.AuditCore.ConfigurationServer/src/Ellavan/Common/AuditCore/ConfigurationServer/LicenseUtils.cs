/*
 * Static entry points for license checks over audit configuration nodes. Each call that takes a
 * node builds a fresh LicenseInfoProvider or ProductLicenseStateReader and delegates to it, so
 * nothing is kept between calls. The ILicenseInfo helpers then classify a license by its expiry,
 * or by comparing its Type with configured key strings ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer.ProductLicenseState;
namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    public static class LicenseUtils
    {
        public static bool IsOutOfCompliance(IACNode licenses) => new LicenseInfoProvider(licenses).CheckOutOfCompliance();
        public static IProductLicenseState GetProductLicenseState(IACNode productLicenseStateNode) => new ProductLicenseStateReader(productLicenseStateNode).ReadProductLicenseState();
        public static IEnumerable<ProductFeature> GetProductFeatures(IACNode productLicenseStateNode) => new ProductLicenseStateReader(productLicenseStateNode).ReadProductFeatures();
        public static bool IsRiskAssessmentEnabled(IACNode productLicenseState) => IsFeatureEnabled(productLicenseState, LicenseKeys.ProductLicenseKeys.ProductStateKeys.StateKeyBp);
        public static bool IsUserAccountDetailsEnabled(IACNode productLicenseState) => IsFeatureEnabled(productLicenseState, LicenseKeys.ProductLicenseKeys.ProductStateKeys.StateKeyBq);
        /// <summary>
        /// Reads every feature again on each call and takes the first whose name matches exactly
        /// and case-sensitively; a missing feature counts as disabled. A null node throws
        /// ArgumentException here, before the reader's constructor would throw
        /// ArgumentNullException.
        /// </summary>
        static bool IsFeatureEnabled(IACNode productLicenseState, string featureName) { if (productLicenseState == null) { throw new ArgumentException("productLicenseState"); } var productFeature = GetProductFeatures(productLicenseState).FirstOrDefault(x => x.FeatureName == featureName); return productFeature != null && productFeature.Enabled; }
        public static ILicenseInfo GetLicenseInfo(IACNode licenses, string auditedSystem) => new LicenseInfoProvider(licenses).ReadLicenseInfo(auditedSystem);
        /// <summary>
        /// Returns remaining time, not a count of days: the expiry converted to UTC minus now. An
        /// expiry two hours ahead gives about +2:00:00, and a past one gives a negative span. A
        /// Local or Unspecified expiry is treated as local time, and a null expiry gives null.
        /// </summary>
        public static TimeSpan? DaysLeft(ILicenseInfo licenseInfo) { if (licenseInfo.ExpirationDate != null) { return licenseInfo.ExpirationDate.Value.ToUniversalTime() - DateTime.UtcNow; } return null; }
        /// <summary>
        /// A null span means no expiry, so never expired; a span of exactly zero counts as expired.
        /// </summary>
        public static bool IsExpired(ILicenseInfo licenseInfo) { var daysLeft = DaysLeft(licenseInfo); return daysLeft != null && daysLeft.Value <= TimeSpan.Zero; }
        public static bool IsEvaluation(ILicenseInfo licenseInfo) => string.Equals(licenseInfo.Type, LicenseKeys.ServerSettingKeys.ServerSettingKeyBv, StringComparison.OrdinalIgnoreCase);
        public static bool IsFreeware(ILicenseInfo licenseInfo) => string.Equals(licenseInfo.Type, LicenseKeys.ServerSettingKeys.ServerSettingKeyBu, StringComparison.OrdinalIgnoreCase);
        public static bool IsUnavailable(ILicenseInfo licenseInfo) => string.Equals(licenseInfo.Type, LicenseKeys.ServerSettingKeys.ServerSettingKeyBt, StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// An unknown (null) status is not treated as freeware.
        /// </summary>
        public static bool IsFreeware(IProductLicenseState productLicenseState) { if (productLicenseState.ProductLicenseStatus != null) { return productLicenseState.ProductLicenseStatus.Value == ProductLicenseStatus.Freeware; } return false; }
    }
}
