/*
 * Finds the online collector configuration node of a managed object among the children of the
 * audited-systems container of the wrapped source node. The accepted child name depends on whether
 * the product runs in its Teams mode, and the caller chooses whether the node must exist.
 */
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Configurations.NodesContainers.Enums;
using System.Collections.Generic;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.O365.Spa.Core.Configurations.Nodes
{
    /// <inheritdoc cref="Ellavan.Spa.Common.Core.Configurations.Nodes.ManagedObjectNode2" />
    public class ManagedObjectNode2 : Ellavan.Spa.Common.Core.Configurations.Nodes.ManagedObjectNode2, IManagedObjectNode
    {
        /// <summary>
        /// Each list holds a single collector name and is built once per type, so every call
        /// chooses between the same two instances.
        /// </summary>
        private static readonly IEnumerable<string> SpaOnlineEnabledSourcesNames;
        private static readonly IEnumerable<string> TeamsCompatibleEnabledSourcesNames;

        static ManagedObjectNode2()
        {
            SpaOnlineEnabledSourcesNames = new List<string>
            {
                SpaOnlineCollectorNode.Name
            };

            TeamsCompatibleEnabledSourcesNames = new List<string>
            {
                TeamsCollectorNode.Name
            };
        }

        /// <summary>isAttached: the node is owned, and disposed with this object.</summary>
        public ManagedObjectNode2(IACNode source, bool isAttached)
            : base(source, isAttached)
        {
        }

        /// <inheritdoc cref="IManagedObjectNode"/>
        public IACNode GetSpaOnlineCollectorNode(bool isRequired)
        {
            // ProductInfo.isForTeams switches the lookup to the Teams collector name instead of
            // the online collector name.
            var enabledSourceNames = ProductInfo.isForTeams ? TeamsCompatibleEnabledSourcesNames : SpaOnlineEnabledSourcesNames;

            // Required lookups go through GetChildByName with false as its last argument, and
            // optional ones through FindChildByName, both with the same container name and
            // candidate names.
            return isRequired
                ? Source.GetChildByName(AuditedSystems.Name, enabledSourceNames, false)
                : Source.FindChildByName(AuditedSystems.Name, enabledSourceNames);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
