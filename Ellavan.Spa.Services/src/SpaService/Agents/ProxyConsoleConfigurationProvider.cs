// Written from its callers (ServiceHostProxy, which builds the instance's console configuration with it; AgentManager, which reads the supported agent versions from it).
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// The console-side settings of one host item (its data paths under the product's repository),
    /// with the SharePoint agent versions the instance works with.
    /// </summary>
    internal sealed class ProxyConsoleConfigurationProvider : CommonConfiguration<HostItemKey, SpaServiceConfiguration>, IConsoleConfiguration
    {
        /// <summary>The file, in the product's installation folder, that lists the supported agent versions.</summary>
        public const string SupportedAgentsFileShortName = "SupportedAgentVersions.txt";

        private readonly string installationPath;

        private ICollection<Version> supportedAgents = new HashSet<Version>();

        public ProxyConsoleConfigurationProvider(IRootNode rootNode, SpaServiceConfiguration configuration, string installationPath)
            : base(rootNode, configuration, ProductInfo.Get().SubProductName)
        {
            this.installationPath = installationPath;
        }

        /// <summary>Null when the installation folder is not known (the product's registry key is missing).</summary>
        public string SupportedAgentsFileName => string.IsNullOrEmpty(installationPath) ? null : Path.Combine(installationPath, SupportedAgentsFileShortName);

        /// <summary>The agent versions besides the product's own; none unless the file lists some.</summary>
        public ICollection<Version> SupportedAgents
        {
            get { return supportedAgents; }
            set { supportedAgents = value ?? new HashSet<Version>(); }
        }
    }
}
