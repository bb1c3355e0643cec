/*
 * Reads the risk assessment flag from the product license state node on the config server. The
 * node is retrieved on the first access to RiskAssessmentNode or RiskAssessmentEnabled, then kept
 * for the life of the loader.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers
{
    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    
    /// <summary>
    /// Class for reading Risk Assessment state from Configuration Server.
    /// </summary>
    public class ProductLicenseStateLoader
    {
        protected readonly IConfigServer _configServer;

        protected IACNode _riskAssessmentNode;

        public ProductLicenseStateLoader(IConfigServer configServer)
        {
            _configServer = configServer;
        }

        public bool RiskAssessmentEnabled
        {
            // False is passed as the fallback value to use when the attribute cannot be read.
            get => (RiskAssessmentNode.GetAttributeBool(ConfigServerNames.RiskAssessmentEnabled, false));
        }

        public IACNode RiskAssessmentNode
        {
            get
            {
                // Caching means later server-side changes are not seen by this instance. The node
                // is also never disposed here.
                if (_riskAssessmentNode == null)
                {
                    _riskAssessmentNode =
                        _configServer.RetrieveByPath(
                            ConfigServerNames.ProductLicenseStateRiskAssessmentPath);
                }

                return _riskAssessmentNode;
            }
        }
    }
}
