/*
 * Reads the installation identifier attribute from the configuration server node at
 * InstallIdentifierKeyPath. It returns an empty string, with a traced warning, when the node does
 * not exist.
 */
using System.Diagnostics;
using Ellavan.AuditCore;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator
{
    internal static partial class InstallIdentityConfigurationReader
    {
        /// <summary>
        /// A property that queries the configuration server again on each access rather than
        /// caching the node.
        /// </summary>
        private static IACNode InstalationNode => GetConfigServer()
            .RetrieveByPathIfExists(InstallIdentifierKeyPath);

        private static IConfigServer GetConfigServer() => ConfigServerFactory.GetInstance();

        public static string ReadInstallIdentifier()
        {
            var node = InstalationNode;

            if (node == null)
            {
                Trace.TraceWarning("Installation key has been not found!");
                return string.Empty;
            }

            var installId = node.GetAttributeString(InstallIdintifierKeyName);
            return installId;
        }
    }
}
