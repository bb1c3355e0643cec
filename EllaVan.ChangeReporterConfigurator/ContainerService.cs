// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its callers (031).
// Containers stand at \Configuration\ManagedObjects\<container>\AuditedSystems\<audited system Guid>
// (028 ConfigServerNames).
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    public sealed class ContainerService
    {
        internal const string ManagedObjectsPath = @"\Configuration\ManagedObjects";
        internal const string AuditedSystemsNodeName = "AuditedSystems";

        private readonly IConfigServer configServer;

        public ContainerService(IConfigServer configServer)
        {
            this.configServer = configServer ?? throw new ArgumentNullException(nameof(configServer));
        }

        /// <summary>Every container with the audited systems it holds (children named by Guid).</summary>
        public IEnumerable<ContainerInfo> Read()
        {
            var root = configServer.RetrieveByPathIfExists(ManagedObjectsPath);
            if (root == null)
                return Array.Empty<ContainerInfo>();
            return root.Children.Select(container => new ContainerInfo
            {
                Name = container.Name,
                AuditedSystems = (container.CheckChildByName(AuditedSystemsNodeName)?.Children ?? new IACNode[0])
                    .Where(system => Guid.TryParse(system.Name, out _))
                    .Select(system => new AuditedSystemInfo { Id = Guid.Parse(system.Name) })
                    .ToArray(),
            }).ToArray();
        }
    }

    public sealed class ContainerInfo
    {
        public string Name { get; set; }
        public IReadOnlyCollection<AuditedSystemInfo> AuditedSystems { get; set; }
    }

    public sealed class AuditedSystemInfo
    {
        public Guid Id { get; set; }
    }
}
