// The rest of ProductInfo (../ProductInfo.cs) that the host (172 StartUtils, ServiceHostProxy,
// TaskService, BackgroundTaskManager) reads, and IProductInfo, which 141's e-mail reports and
// SystemInfoLogger take. The product's own names (hidden in its resources) are not in the tree: the
// names here are this build's own, from the assembly and the collector node the auditor configures.
using System;
using System.Reflection;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Core
{
    public partial class ProductInfo : IProductInfo
    {
        private const string Name = "Spa";

        public string AuditSystemName => Name;
        public string AuditSystemNameShortering => Name;
        public string ProductName => Name;
        public string SubProductName => Name;
        public string ShortSubProductName => Name;
        public string AppName => Name;
        /// <summary>The folder of the product's logs and data.</summary>
        public string FolderName => Name;
        public Version Version => typeof(ProductInfo).Assembly.GetName().Version;
        public EventLogInfo AuditSystemEventLog => new EventLogInfo(Name, Name);
        /// <summary>The collector node of the auditor; its licence is kept under this name.</summary>
        public string CollectorId => SpaCollectorMetaInformationNode.Name;
    }
}
