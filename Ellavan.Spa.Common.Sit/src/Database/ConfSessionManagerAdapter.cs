/*
 * Implements IConfSessionManager by wrapping a ConfSessionManager built in the constructor and
 * forwarding each member to it. The trace logger and cancellation token are converted through
 * AdapterFactory.Create. Connection settings, normalMoName, moId, iicp and productCode pass
 * through untouched. Only the longest constructor supplies a bulk initiator and a deadlock retry
 * configuration; the shorter ones pass neither.
 */
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Upload;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Spa.Common.Sit.Database
{
    public class ConfSessionManagerAdapter : IConfSessionManager
    {
        readonly ConfSessionManager _confSessionManager;

        /// <summary>
        /// connectionTimeout and operationTimeout reach ConfSessionManager in that order in every
        /// overload.
        /// </summary>
        public ConfSessionManagerAdapter(string connectionString, string normalMoName, Guid moId, Action<Action> iicp, int connectionTimeout, int operationTimeout, int productCode, ITraceLogger trace)
        {
            _confSessionManager = new ConfSessionManager(connectionString, normalMoName, moId, iicp, connectionTimeout, operationTimeout, productCode, AdapterFactory.Create(trace));
        }

        public ConfSessionManagerAdapter(
            string connectionString,
            string normalMoName,
            Guid moId,
            Action<Action> iicp,
            int connectionTimeout,
            int operationTimeout,
            int productCode,
            ITraceLogger trace,
            CancellationToken cancellationToken)
        {
            _confSessionManager = new ConfSessionManager(
                connectionString,
                normalMoName,
                moId,
                iicp,
                connectionTimeout,
                operationTimeout,
                productCode,
                AdapterFactory.Create(trace),
                AdapterFactory.Create(cancellationToken));
        }

        /// <summary>
        /// The bulk initiator is handed over as is, so entering and leaving bulk stages depends
        /// entirely on the initiator the caller built.
        /// </summary>
        public ConfSessionManagerAdapter(
            string connectionString,
            string normalMoName,
            Guid moId,
            Action<Action> iicp,
            int connectionTimeout,
            int operationTimeout,
            int productCode,
            IBulkInitiator bulkInitiator,
            ITraceLogger trace,
            DeadlockRetryConfiguration retryConfig,
            CancellationToken cancellationToken)
        {
            _confSessionManager = new ConfSessionManager(
                connectionString,
                normalMoName,
                moId,
                iicp,
                connectionTimeout,
                operationTimeout,
                productCode,
                bulkInitiator,
                AdapterFactory.Create(trace),
                retryConfig,
                AdapterFactory.Create(cancellationToken));
        }

        /// <summary>
        /// Forwarded property; the value lives only in the wrapped manager.
        /// </summary>
        public int DeadlockPriority
        {
            get { return _confSessionManager.DeadlockPriority; }
            set { _confSessionManager.DeadlockPriority = value; }
        }

        public DateTime GetZeroSessionDateTime()
        {
            return _confSessionManager.GetZeroSessionDateTime();
        }

        public IEnumerable<IConfRepSession> GetAvailableSessionCollection()
        {
            // Returns the wrapped manager's collection object itself, without copying.
            return _confSessionManager.GetAvailableSessionCollection();
        }

        public void DeleteZeroSession()
        {
            _confSessionManager.DeleteZeroSession();
        }

        public void DeleteSession(IConfRepSession session)
        {
            // The session is passed through with no checks of its own.
            _confSessionManager.DeleteSession(session);
        }

        public void UpdateSessionNames()
        {
            _confSessionManager.UpdateSessionNames();
        }

        /// <summary>
        /// Disposes the wrapped manager, which this adapter created and alone references.
        /// </summary>
        public void Dispose()
        {
            _confSessionManager.Dispose();
        }
    }
}
