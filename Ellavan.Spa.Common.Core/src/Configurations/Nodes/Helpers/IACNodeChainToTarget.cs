/*
 * Declares getting, setting and removing a target IACNode relative to a given parent node.
 */
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers
{
    public interface IACNodeChainToTarget
    {
		IACNode GetTarget(IACNode parent);
        bool RemoveTarget(IACNode parent);
        void SetTarget(IACNode node, IACNode parent);
	}
}
