using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using System;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.O365.Spa.Core.Configurations.Nodes
{
    /// <summary>
    /// Represents the Office 365 managed object node.
    /// </summary>
    /// <seealso cref="Ellavan.Spa.Common.Core.Configurations.Nodes.ManagedObjectNode" />
    /// <seealso cref="IManagedObjectNode" />
    public sealed class ManagedObjectNode : Ellavan.Spa.Common.Core.Configurations.Nodes.ManagedObjectNode, IManagedObjectNode
    {
        /// <summary>
        /// The SPA online collector path
        /// </summary>
        private readonly string SpaOnlineCollectorPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedObjectNode" /> class.
        /// </summary>
        /// <param name="serverFactory">The server factory.</param>
        /// <param name="managedObjectName">The name.</param>
        /// <param name="lockPolicy">The lock policy.</param>
        public ManagedObjectNode(Func<IConfigServer> serverFactory, string managedObjectName, ILockPolicy lockPolicy)
            : base(serverFactory, managedObjectName, lockPolicy)
        {
            // The path is resolved once at construction, so every later lookup uses the same
            // collector path.
            SpaOnlineCollectorPath = GetCollectorPath(SpaOnlineCollectorNode.Name);
        }

        /// <inheritdoc cref="IManagedObjectNode"/>
        public IACNode GetSpaOnlineCollectorNode(bool isRequired)
        {
            // When required, a missing node is left to RetrieveByPath to report; otherwise
            // RetrieveByPathIfExists is used so the caller can handle its absence.
            return isRequired
                 ? GetServer().RetrieveByPath(SpaOnlineCollectorPath)
                 : GetServer().RetrieveByPathIfExists(SpaOnlineCollectorPath);
        }

        /// <summary>
        /// Adds nothing to the base cleanup and only forwards the disposing flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
