/*
 * Internal contract, since it has no access modifier, that returns collector status nodes and
 * removes those matching an array of collector status ids.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    interface IAuditSystemStatusesNode
    {
        ICollection<IACNode> TryGetCollectorStatusNodes();
        void RemoveCollectorStatusNodes(string[] collectorStatusIds);
    }
}
