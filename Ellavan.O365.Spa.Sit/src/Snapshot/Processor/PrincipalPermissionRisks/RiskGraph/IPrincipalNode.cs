/*
 * Node of a principal graph, holding the principal it wraps and a collection of child nodes.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph
{
    interface IPrincipalNode
    {
        Principal Principal { get; }
        ICollection<IPrincipalNode> Children { get; }
    }
}
