/*
 * Reads the custom instance identifier from a node on the shared configuration server. When the
 * node is absent it logs a trace warning and returns an empty string.
 */
using System.Diagnostics;
using Ellavan.AuditCore;


namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    internal sealed class MspAuditCoreConfigurationReader : IMspAuditCoreConfigurationReader
    {
        private static IConfigServer ConfigServer => ConfigServerFactory.GetInstance();
        /// <summary>
        /// Being a property, this queries the server on every access, so the null check and the
        /// attribute read each look up the node.
        /// </summary>
        private static IACNode NcConfigurationNode => ConfigServer.RetrieveByPathIfExists("AuditArchive\\MSP\\EllaVanConnect\\Server");

        public string ReadCustomInstanceIdentifier()
        {
            if (NcConfigurationNode == null)
            {
                Trace.TraceWarning("Configuration node not found.");
                return string.Empty;
            }

            return NcConfigurationNode.GetAttributeString("CustomInstanceIdentifier");
        }
    }
}
