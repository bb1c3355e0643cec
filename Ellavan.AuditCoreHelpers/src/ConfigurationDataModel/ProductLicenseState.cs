/*
 * Carries a single license flag: whether risk assessment is enabled.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class ProductLicenseState
    {
        public bool RiskAssessmentEnabled { get; set; }
    }
}
