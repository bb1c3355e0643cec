/*
 * Supplies two delegates: one that creates an IACNode and one that finds a node inside a given
 * parent.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers
{
    public interface IACNodeObtainPolicy
    {
        Func<IACNode> CreationPolicy { get; }
        Func<IACNode, IACNode> FindingInParentPolicy { get; }
    }
}
