/*
 * Disposable graph of principal nodes that can be enumerated over its nodes. Principals, nodes and
 * child principals are looked up by integer id, and ProcessChildren maps a node's children through
 * caller-supplied functions.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph
{
    interface IRiskGraph : IDisposable, IEnumerable<IPrincipalNode>
    {
        bool TryGetPrincipal(int id, out Principal principal);
        IPrincipalNode GetNode(int id);
        IEnumerable<T> ProcessChildren<T>(IPrincipalNode node, Func<Principal, T> resultor, Func<Principal, bool> predicator);
        IEnumerable<Principal> GetChildren(int id);
    }
}
