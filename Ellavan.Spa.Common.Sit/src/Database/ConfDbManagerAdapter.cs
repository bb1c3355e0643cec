/*
 * Implements IConfDbManager by wrapping a ConfDbManager that each constructor builds, and
 * forwarding every member to it. The constructors differ only in what they pass on. The trace
 * logger is always converted through AdapterFactory.Create; the optional cancellation token is
 * converted the same way, and the deadlock retry configuration is passed as given.
 */
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Upload;
using System;
using System.Threading;

namespace Ellavan.Spa.Common.Sit.Database
{
    public class ConfDbManagerAdapter : IConfDbManager
    {
        ConfDbManager _confDbManager;

        /// <summary>
        /// This form passes neither a cancellation token nor a retry configuration to
        /// ConfDbManager.
        /// </summary>
        public ConfDbManagerAdapter(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace)
        {
            _confDbManager = new ConfDbManager(connectionString, iicp, connectionTimeout, operationTimeout, AdapterFactory.Create(trace));
        }

        public ConfDbManagerAdapter(
            string connectionString,
            Action<Action> iicp,
            int connectionTimeout,
            int operationTimeout,
            ITraceLogger trace,
            CancellationToken cancellationToken)
        {
            _confDbManager = new ConfDbManager(
                connectionString,
                iicp,
                connectionTimeout,
                operationTimeout,
                AdapterFactory.Create(trace),
                AdapterFactory.Create(cancellationToken));
        }

        /// <summary>
        /// The retry configuration is passed unchanged; only the logger and token go through
        /// AdapterFactory.
        /// </summary>
        public ConfDbManagerAdapter(
            string connectionString,
            Action<Action> iicp,
            int connectionTimeout,
            int operationTimeout,
            ITraceLogger trace,
            DeadlockRetryConfiguration retryConfig,
            CancellationToken cancellationToken)
        {
            _confDbManager = new ConfDbManager(
                connectionString,
                iicp,
                connectionTimeout,
                operationTimeout,
                AdapterFactory.Create(trace),
                retryConfig,
                AdapterFactory.Create(cancellationToken));
        }

        /// <summary>
        /// Reads and writes go straight to the wrapped manager; no value is kept here.
        /// </summary>
        public int DeadlockPriority
        {
            get { return _confDbManager.DeadlockPriority; }
            set { _confDbManager.DeadlockPriority = value; }
        }

        public int GetDbVersion()
        {
            return _confDbManager.GetDbVersion();
        }

        public void OptimizeDatabase()
        {
            _confDbManager.OptimizeDatabase();
        }

        /// <summary>
        /// Disposes the wrapped manager, which this adapter created and alone references.
        /// </summary>
        public void Dispose()
        {
            _confDbManager.Dispose();
        }
    }
}
