/*
 * Wraps another execution manager so that connections for the given domain are opened before it
 * runs; they stay open after Execute returns until Dispose releases them.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow.Common
{
    public class ConnectionExecutionManager : IDisposable, IExecutionManager
    {
        private readonly string _domainName;
        /// <summary>
        /// Owned by this instance and disposed in Dispose.
        /// </summary>
        private readonly ConnectionsManager _connectionManager = new ConnectionsManager();

        private readonly IExecutionManager _executionManager;

        public ConnectionExecutionManager(string domainName, IExecutionManager executionManager)
        {
            _domainName = domainName;
            _executionManager = executionManager;
        }


        private void OpenConnections()
        {
            Trace.TraceInformation("Opening connections.");
            _connectionManager.OpenConnections(_domainName);
        }

        public void Execute()
        {
            OpenConnections();
            // A null inner manager is allowed; Execute then only opens connections.
            if (_executionManager != null)
            {
                _executionManager.Execute();
            }
        }

        public void Dispose()
        {
            _connectionManager.Dispose();
        }
    }
}
