/*
 * Bundles the two delegates that describe one chain step for ACNodeChainToTarget: one finds the
 * node inside a given parent, where null means absent, and one creates a new node. Both are
 * required and are fixed once the object is constructed.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers
{
    public class ACNodeObtainPolicy : IACNodeObtainPolicy
    {
        private readonly Func<IACNode> _creationPolicy;
        private readonly Func<IACNode, IACNode> _findingInParentPolicy;

        public ACNodeObtainPolicy(Func<IACNode> creationPolicy, Func<IACNode, IACNode> findingInParentPolicy)
        {
            if (null == creationPolicy) throw new ArgumentNullException(nameof(creationPolicy));
            if (null == findingInParentPolicy) throw new ArgumentNullException(nameof(findingInParentPolicy));

            _creationPolicy = creationPolicy;
            _findingInParentPolicy = findingInParentPolicy;
        }

        public Func<IACNode> CreationPolicy
        {
            get { return _creationPolicy; }
        }

        public Func<IACNode, IACNode> FindingInParentPolicy
        {
            get { return _findingInParentPolicy; }
        }
    }
}
