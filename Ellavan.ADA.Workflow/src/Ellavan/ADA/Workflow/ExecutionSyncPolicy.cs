/*
 * Base for work plan sync policies. Each policy builds one SingleInstance named by joining the
 * instance id and the container id, exposes it to subclasses through Instance, and disposes it
 * when the policy is disposed.
 */
using System;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Provides interface and concrete implementation for WorkPlans sync policies.
    /// </summary>
    public abstract class ExecutionSyncPolicy : IDisposable
    {
        private readonly SingleInstance _instance;

        public abstract bool TrySynchonizeExecution();

        protected ExecutionSyncPolicy(string instanceId, Guid containerId)
        {
            _instance = new SingleInstance(string.Format("{0}{1}", instanceId, containerId));
        }

        protected SingleInstance Instance
        {
            get { return _instance; }
        }

        public void Dispose()
        {
            Instance?.Dispose();
        }
    }
}
