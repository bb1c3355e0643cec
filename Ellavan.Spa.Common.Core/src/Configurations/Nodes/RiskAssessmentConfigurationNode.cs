/*
 * Gives access to the risk assessment configuration node and to its proxy configuration child.
 * Each one is looked up by its full path on a config server that is passed in at construction.
 * Every call queries the server again, and Dispose leaves the server untouched.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "server", Justification = "Object is accessed by user")]
    public class RiskAssessmentConfigurationNode : IRiskAssessmentConfigurationNode
    {
        /// <summary>
        /// Supplied by the caller and never disposed here, as the attribute on the class records.
        /// </summary>
        private readonly IConfigServer _server;

        public RiskAssessmentConfigurationNode(IConfigServer configServer)
        {
            _server = configServer;
        }

        #region Implementation of IRiskAssessmentConfigurationNode

        public IACNode GetRiskAssessmentConfigurationNode()
        {
            return _server.RetrieveByPathIfExists(Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.Path);
        }

        public IACNode GetProxyConfigurationNode()
        {

            // Uses the full path of the proxy node instead of a child lookup, so the parent node
            // does not have to be fetched first.
            return _server.RetrieveByPathIfExists(Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.ProxyConfiguration.Path);
        }
         
        #endregion

        protected virtual void Dispose(bool disposing)
        {}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
