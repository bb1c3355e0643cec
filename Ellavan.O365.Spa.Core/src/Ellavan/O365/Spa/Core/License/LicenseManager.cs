/*
 * Builds LicenseData snapshots for two systems from the configuration tree reached through the
 * root node: GetLicense covers the one named by SpaOnlineCollectorNode.Name and GetAicLicense the
 * one named by AicCollectorNode.Name. Both methods follow the same steps. They read one system's
 * license info, take expiry, availability, days left and type from it, and then fill compliance
 * and risk-assessment state from shared helpers. Those two flags take no system name, so both
 * methods report the same values for them. Every helper opens its node and disposes it before
 * returning, so each call re-reads configuration.
 */
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using System;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.O365.Spa.Core.License
{
   public class LicenseManager : ILicenseManager
    {
        private readonly IRootNode m_rootNode;

        private readonly string m_spaOnlineSystemName = SpaOnlineCollectorNode.Name;
        private readonly string m_aicSystemName = AicCollectorNode.Name;

        public LicenseManager(IRootNode rootNode)
        {
            m_rootNode = rootNode;
        }
        
        public LicenseData GetLicense()
        {
            var spaLicenseInfo = GetSystemLicenseInfo(m_spaOnlineSystemName);
            var daysLeft = LicenseUtils.DaysLeft(spaLicenseInfo);

            var licenseData = new LicenseData
                                  {
                                      IsExpired = LicenseUtils.IsExpired(spaLicenseInfo),
                                      IsUnavailable = LicenseUtils.IsUnavailable(spaLicenseInfo),
                                      DaysLeft = (daysLeft == null) ? long.MaxValue : daysLeft.Value.Days
                                  };

            licenseData.IsOutOfComplience = IsOutOfCompliance();
            licenseData.LicenseType = spaLicenseInfo.Type;
            licenseData.IsRiskAssessmentEnabled = IsRiskAssessmentEnabled();
            return licenseData;
        }

        /// <summary>
        /// Same steps as GetLicense, but for the AIC system name; only the license-info lookup
        /// differs.
        /// </summary>
        public LicenseData GetAicLicense()
        {
            var aicLicenseInfo = GetSystemLicenseInfo(m_aicSystemName);
            var daysLeft = LicenseUtils.DaysLeft(aicLicenseInfo);

            var licenseData = new LicenseData
            {
                IsExpired = LicenseUtils.IsExpired(aicLicenseInfo),
                IsUnavailable = LicenseUtils.IsUnavailable(aicLicenseInfo),
                DaysLeft = (daysLeft == null) ? long.MaxValue : daysLeft.Value.Days
            };

            licenseData.IsOutOfComplience = IsOutOfCompliance();
            licenseData.LicenseType = aicLicenseInfo.Type;
            licenseData.IsRiskAssessmentEnabled = IsRiskAssessmentEnabled();
            return licenseData;
        }

        private bool IsRiskAssessmentEnabled()
        {
            bool isRiskAssessmentEnabled;
            // Risk assessment is read from the product license state node, not from the licenses
            // node that the other helpers use.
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

        /// <summary>
        /// The node is disposed as soon as the info is fetched, and the info is returned after the
        /// node's scope ends.
        /// </summary>
        private ILicenseInfo GetSystemLicenseInfo(string system)
        {
            ILicenseInfo licenseInfo;
            using (var licensesNode =  m_rootNode.GetLicensesNode())
            {
                licenseInfo = LicenseUtils.GetLicenseInfo(licensesNode, system);
            }
            return licenseInfo;
        }
    }
}
