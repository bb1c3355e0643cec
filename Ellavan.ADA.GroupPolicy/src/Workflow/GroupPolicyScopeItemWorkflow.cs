/*
 * Scope-item execution manager for Group Policy whose only change is building a
 * GroupPolicySynchronizedExecutor that carries the incremental-update flag.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GroupPolicyScopeItemWorkflow : GpCommonScopeItemExecutionManager
    {
        private readonly bool _incrementalUpdate;

        /// <summary>
        /// incrementalUpdate defaults to false and is only stored for CreateExecutor. The base
        /// receives null as its fourth argument.
        /// </summary>
        public GroupPolicyScopeItemWorkflow(Guid containerId, Guid scopeId, string errorFileName, bool incrementalUpdate = false)
            : base(containerId, scopeId, errorFileName, null)
        {
            _incrementalUpdate = incrementalUpdate;
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            return new GroupPolicySynchronizedExecutor(scopeItemId, Configuration, EventLogger, errorFileName, _incrementalUpdate);
        }
    }
}
