/*
 * Fetches the risk assessment configuration node from the config server using its full path under
 * the collectors settings. This is the same path that RiskAssessmentConfigurationNode uses. Each
 * call queries the server again, and Dispose does nothing with the server.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ellavan.AuditCore;
using static Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Common.Core.Configurations.Nodes;


namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "_configServer", Justification = "Object is accessed by user")]
    public class SpaSitConfigurationNode : ISpaSitConfigurationNode
    {
        /// <summary>
        /// Supplied by the caller and not disposed here, as the attribute on the class records.
        /// </summary>
        private readonly IConfigServer _configServer;

        public SpaSitConfigurationNode(IConfigServer configServer)
        {
            _configServer = configServer;
        }





        public IACNode GetRiskAssessmentConfigurationNode()
        {
            return _configServer.RetrieveByPathIfExists(Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.RiskAssessmentConfiguration.Path);
        }
     
	

        protected virtual void Dispose(bool disposing)
        { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
