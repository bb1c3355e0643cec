/*
 * Looks up status nodes per collector and per managed object beneath a given root node, and
 * optionally creates them. Disposal releases the root only when ownsNode was true.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Wrappers;


using static Ellavan.Spa.Common.Core.NodeExtensions;


namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public sealed class ManagedObjectsDataCollectionStatus : IManagedObjectsDataCollectionStatus
    {
        private readonly IACNode rootNode;
        private readonly bool ownsNode;

        public ManagedObjectsDataCollectionStatus(IACNode rootNode, bool ownsNode)
        {
            if (rootNode == null)
            {
                throw new ArgumentNullException(nameof(rootNode));
            }

            this.rootNode = rootNode;
            this.ownsNode = ownsNode;
        }

        public IACNode GetStatusNode(string collectorId, string managedObject, bool createIfNotExists)
        {
            // Both branches pass collectorId as the child name and the managed object as the next
            // name, the same shape ManagedObjectNode2.GetCollectorNode uses for AuditedSystems and
            // a collector id.
            var mo = new[] { managedObject };
            if (!createIfNotExists)
            {
                // Without creation, FindChildByName is used rather than GetChildByName with a
                // false flag.
                return rootNode.FindChildByName(collectorId, mo);
            }

            return rootNode.GetChildByName(collectorId, mo, true);
        }

        public void Dispose()
        {
            // The class is sealed, so Dispose releases an owned root directly, without a virtual
            // Dispose(bool).
            if (ownsNode)
            {
                this.rootNode.Dispose();
            }

        }
    }
}
