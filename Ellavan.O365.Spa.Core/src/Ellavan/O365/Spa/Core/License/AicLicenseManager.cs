/*
 * Builds a LicenseData snapshot for the system named by AicCollectorNode.Name from the
 * configuration tree reached through the root node. GetLicense reads that system's license info
 * once and takes expiry, availability, days left and type from it. It then reads compliance and
 * risk-assessment state through two more node lookups. Each helper opens its node, asks
 * LicenseUtils for the value and disposes the node before returning, so nothing is cached and
 * every call re-reads configuration.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.O365.Spa.Core.License
{
    public class AicLicenseManager : ILicenseManager
    {
        private readonly IRootNode m_rootNode;

        private readonly string m_aicSystemName = AicCollectorNode.Name;
        
        public AicLicenseManager(IRootNode rootNode)
        {
            m_rootNode = rootNode;
        }
        
        public LicenseData GetLicense()
        {
            var aicLicenseInfo = GetSystemLicenseInfo(m_aicSystemName);
            // A null result from DaysLeft is reported as long.MaxValue; otherwise the Days part of
            // the returned value is stored.
            var daysLeft = LicenseUtils.DaysLeft(aicLicenseInfo);

            var licenseData = new LicenseData
            {
                IsExpired = LicenseUtils.IsExpired(aicLicenseInfo),
                IsUnavailable = LicenseUtils.IsUnavailable(aicLicenseInfo),
                DaysLeft = daysLeft == null ? long.MaxValue : daysLeft.Value.Days
            };

            // Compliance is asked of the whole licenses node with no system name, so it does not
            // depend on this system's own license.
            licenseData.IsOutOfComplience = IsOutOfCompliance();
            licenseData.LicenseType = aicLicenseInfo.Type;
            licenseData.IsRiskAssessmentEnabled = IsRiskAssessmentEnabled();
            return licenseData;
        }

        private bool IsRiskAssessmentEnabled()
        {
            bool isRiskAssessmentEnabled;
            using (var licensesNode = m_rootNode.GetProductLicenseStateNode())
            {
                isRiskAssessmentEnabled = LicenseUtils.IsRiskAssessmentEnabled(licensesNode);
            }
            return isRiskAssessmentEnabled;
        }

        private bool IsOutOfCompliance()
        {
            bool isOutOfCompliance;
            using (var licensesNode = m_rootNode.GetLicensesNode())
            {
                isOutOfCompliance = LicenseUtils.IsOutOfCompliance(licensesNode);
            }
            return isOutOfCompliance;
        }

        private ILicenseInfo GetSystemLicenseInfo(string system)
        {
            ILicenseInfo licenseInfo;
            using (var licensesNode = m_rootNode.GetLicensesNode())
            {
                licenseInfo = LicenseUtils.GetLicenseInfo(licensesNode, system);
            }
            return licenseInfo;
        }
    }
}
