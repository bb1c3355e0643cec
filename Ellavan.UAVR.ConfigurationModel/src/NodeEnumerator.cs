/*
 * Adapts an enumerator over raw IACNode children into one over typed wrappers, building a new
 * wrapper through the creation policy on every read of Current. MoveNext and Reset pass straight
 * through to the inner enumerator. Dispose does nothing, leaving the inner enumerator undisposed.
 */
using System.Collections;
using System.Collections.Generic;
using Ellavan.AuditCore;
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.UAVR.ConfigurationModel
{
    /// <summary>
    /// Implements common methods of NodeEnumerator
    /// </summary>
    /// <typeparam name="T">Some type(RuleNode, RuleListActionNode, GroupNode, GroupListActionNode)</typeparam>
    public class NodeEnumerator<T> : IEnumerator<T>
    {
        private IEnumerator<IACNode> _enumerator;
        private ICreationPolicy<T> _creationPolicy;

        public NodeEnumerator(IEnumerator<IACNode> enumerator, ICreationPolicy<T> creationPolicy)
        {
            _enumerator = enumerator;
            _creationPolicy = creationPolicy;
        }


        public T Current
        {
            // Reading Current twice yields two wrappers over the same node; with MonitoredItemNode
            // as T, each construction also repairs that node.
            get { return _creationPolicy.Create(_enumerator.Current); }
        }

        public void Dispose()
        {
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return _enumerator.MoveNext();
        }

        public void Reset()
        {
            _enumerator.Reset();
        }
    }
}
