/*
 * License state for one audited system, read from the licenses node on the configuration server.
 * The constructor reads the license info once and keeps it, so most properties reflect that
 * moment. IsOutOfCompliance instead re-reads the node on every access. A static factory supplies a
 * fixed test license that never reports expiry or restriction.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Common.Sit.Provider;
using System;

namespace Ellavan.Common.Sit.Configuration.License
{
    public class LicenseData : ILicenseData
    {
        private readonly IProvider<IConfigServer> configServerProvider;
        private readonly string licensesNodePath = Constants.LicensesNodePath;
        private readonly ILicenseInfo licenseInfo;

        public LicenseData(IProvider<IConfigServer> configServerProvider, string auditedSystemId)
        {
            this.configServerProvider = Throw.IfNullElseReturn(configServerProvider, nameof(configServerProvider));
            // The node is disposed right after the info is extracted, so only the derived license
            // info outlives the constructor.
            using (var licensesNode = configServerProvider.Get().RetrieveByPath(this.licensesNodePath))
            {
                this.licenseInfo = LicenseUtils.GetLicenseInfo(licensesNode, auditedSystemId);
            }
        }

        #region ILicenseData
        /// <summary>
        /// When LicenseUtils reports no remaining span, the license is treated as unlimited and
        /// long.MaxValue is returned. Otherwise the whole days of that span are returned.
        /// </summary>
        public long DaysLeft => LicenseUtils.DaysLeft(this.licenseInfo)?.Days ?? long.MaxValue;
        public bool IsEvaluation => LicenseUtils.IsEvaluation(this.licenseInfo);
        public bool IsExpired => LicenseUtils.IsExpired(this.licenseInfo);
        public bool IsOutOfCompliance
        {
            get
            {
                // Compliance is checked against the whole licenses node rather than the cached
                // per-system info, so it is fetched fresh and disposed after each read.
                using (var licensesNode = this.configServerProvider.Get().RetrieveByPath(this.licensesNodePath))
                {
                    return LicenseUtils.IsOutOfCompliance(licensesNode);
                }
            }
        }
        public bool IsFreeware => LicenseUtils.IsFreeware(this.licenseInfo);
        public bool IsUnavailable => LicenseUtils.IsUnavailable(this.licenseInfo);
        public string Type => this.licenseInfo.Type;
        #endregion // ILicenseData

        public static ILicenseData GetTestLicense() => new TestLicense();
        /// <summary>
        /// Constant values that report a freeware, non-expired and compliant license with unlimited
        /// days.
        /// </summary>
        private sealed class TestLicense : ILicenseData
        {
            public long DaysLeft => long.MaxValue;
            public bool IsEvaluation => false;
            public bool IsExpired => false;
            public bool IsFreeware => true;
            public bool IsOutOfCompliance => false;
            public bool IsUnavailable => false;
            public string Type => "";
        }
    }
}
