// Written from its callers (172 ServiceHostProxy: new LicenseManager(ProductInfo.Get().CollectorId,
// rootNode)) and modelled on its SharePoint Online twin (120 Ellavan.O365.Spa.Core.License.LicenseManager):
// the licence of the on-premises SharePoint auditor, read from the licences in the configuration
// store under the collector's name. With no licences node, or no licence for the collector in it, it throws
// (the store's ConfigServerException, the licence reader's KeyNotFoundException), as its twin does.
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;

namespace Ellavan.Spa.Core.License
{
    public class LicenseManager : ILicenseManager
    {
        private readonly string m_systemName;
        private readonly IRootNode m_rootNode;

        public LicenseManager(string systemName, IRootNode rootNode)
        {
            m_systemName = systemName;
            m_rootNode = rootNode;
        }

        public LicenseData GetLicense()
        {
            ILicenseInfo licenseInfo;
            bool isOutOfCompliance;
            using (var licensesNode = m_rootNode.GetLicensesNode())
            {
                licenseInfo = LicenseUtils.GetLicenseInfo(licensesNode, m_systemName);
                isOutOfCompliance = LicenseUtils.IsOutOfCompliance(licensesNode);
            }
            bool isRiskAssessmentEnabled;
            using (var productLicenseStateNode = m_rootNode.GetProductLicenseStateNode())
            {
                isRiskAssessmentEnabled = LicenseUtils.IsRiskAssessmentEnabled(productLicenseStateNode);
            }
            var daysLeft = LicenseUtils.DaysLeft(licenseInfo);
            return new LicenseData
            {
                IsExpired = LicenseUtils.IsExpired(licenseInfo),
                IsUnavailable = LicenseUtils.IsUnavailable(licenseInfo),
                DaysLeft = (daysLeft == null) ? long.MaxValue : daysLeft.Value.Days,
                IsOutOfComplience = isOutOfCompliance,
                LicenseType = licenseInfo.Type,
                IsRiskAssessmentEnabled = isRiskAssessmentEnabled
            };
        }
    }
}
