/*
 * Reads the risk assessment license flag from a ConfigServer node, retrieving that node on first
 * access and reusing it on later reads.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers
{
    using Ellavan.AuditCore;
    using Ellavan.AuditCore.ConfigServer.Contracts.Helpers;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

    public class ProductLicenseStateLoader
    {
        protected readonly IConfigServer _configServer;
        /// <summary>
        /// Stays null until RiskAssessmentNode is first read; derived classes can read or set it.
        /// </summary>
        protected IACNode _riskAssessmentNode;

        public ProductLicenseStateLoader(IConfigServer configServer)
        {
            _configServer = configServer;
        }

        public bool RiskAssessmentEnabled
        {
            get
            {
                // Passes false as the default for the attribute read.
                return RiskAssessmentNode.GetAttributeBool(ConfigServerNames.RiskAssessmentEnabled, false);
            }
        }

        public IACNode RiskAssessmentNode
        {
            get
            {
                // Only the first read queries the server; later reads return the cached node.
                if (_riskAssessmentNode == null)
                {
                    _riskAssessmentNode = _configServer.RetrieveByPath(ConfigServerNames.ProductLicenseStateRiskAssessmentPath);
                }

                return _riskAssessmentNode;
            }
        }
    }
}
