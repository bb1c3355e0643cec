/*
 * Wraps two database managers behind the IConfDbManager and IConfSessionManager interfaces by
 * forwarding each call to one inner instance that the adapter creates in its constructor.
 * ConfDbManagerAdapter exposes the database version and optimisation calls, and
 * ConfSessionManagerAdapter exposes session listing, deletion and renaming. Each adapter owns its
 * inner manager, so disposing the adapter disposes that manager. The constructor overloads differ
 * only in which optional collaborators are passed on: a cancellation token, a deadlock retry
 * configuration and, for sessions, a bulk initiator.
 */
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Database
{
    /// <summary>
    /// Thread unsafe
    /// </summary>
    public class ConfDbManagerAdapter : IConfDbManager, IDisposable
    {
        /// <summary>
        /// Created once per adapter and never replaced; every member below delegates to it.
        /// </summary>
        private readonly ConfDbManager _manager;

        /// <summary>
        /// Passes every argument on in the same order; no cancellation token or retry configuration
        /// is supplied here.
        /// </summary>
        public ConfDbManagerAdapter(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace)
        {
            _manager = new ConfDbManager(connectionString, iicp, connectionTimeout, operationTimeout, trace);
        }

        /// <summary>
        /// Same as the shortest overload, but also hands the cancellation token to the inner
        /// manager.
        /// </summary>
        public ConfDbManagerAdapter(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace, ICancellationToken cancellationToken)
        {
            _manager = new ConfDbManager(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken);
        }

        /// <summary>
        /// The only overload that passes a DeadlockRetryConfiguration, placed before the
        /// cancellation token as the inner constructor expects.
        /// </summary>
        public ConfDbManagerAdapter(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace, DeadlockRetryConfiguration retryConfig, ICancellationToken cancellationToken)
        {
            _manager = new ConfDbManager(connectionString, iicp, connectionTimeout, operationTimeout, trace, retryConfig, cancellationToken);
        }

        /// <summary>
        /// No value is stored in the adapter: reads and writes go straight to the inner manager, so
        /// a value set here is the one the manager uses.
        /// </summary>
        public int DeadlockPriority { get => _manager.DeadlockPriority; set => _manager.DeadlockPriority = value; }

        public int GetDbVersion()
        {
            return _manager.GetDbVersion();
        }
        
        public void OptimizeDatabase()
        {
            _manager.OptimizeDatabase();
        }

        /// <summary>
        /// Disposes the manager this adapter created, so the adapter should be the manager's sole
        /// owner.
        /// </summary>
        public void Dispose()
        {
            _manager.Dispose();
        }
    }

    /// <summary>
    /// Thread unsafe
    /// </summary>
    public class ConfSessionManagerAdapter : IConfSessionManager, IDisposable
    {
        /// <summary>
        /// Built in the constructor from the connection string, normalMoName, moId and productCode,
        /// and owned by this adapter.
        /// </summary>
        private readonly ConfSessionManager _manager;

        public ConfSessionManagerAdapter(string connectionString, string normalMoName, Guid moId, Action<Action> iicp, int connectionTimeout, int operationTimeout, int productCode, ITraceLogger trace)
        {
            _manager = new ConfSessionManager(connectionString, normalMoName, moId, iicp, connectionTimeout, operationTimeout, productCode, trace);
        }

        public ConfSessionManagerAdapter(string connectionString, string normalMoName, Guid moId, Action<Action> iicp, int connectionTimeout, int operationTimeout, int productCode, ITraceLogger trace, ICancellationToken cancellationToken)
        {
            _manager = new ConfSessionManager(connectionString, normalMoName, moId, iicp, connectionTimeout, operationTimeout, productCode, trace, cancellationToken);
        }

        /// <summary>
        /// The only overload that accepts an IBulkInitiator; it passes the initiator between
        /// productCode and trace, together with the retry configuration.
        /// </summary>
        public ConfSessionManagerAdapter(string connectionString, string normalMoName, Guid moId, Action<Action> iicp, int connectionTimeout, int operationTimeout, int productCode, IBulkInitiator bulkInitiator, ITraceLogger trace, DeadlockRetryConfiguration retryConfig, ICancellationToken cancellationToken)
        {
            _manager = new ConfSessionManager(connectionString, normalMoName, moId, iicp, connectionTimeout, operationTimeout, productCode, bulkInitiator, trace, retryConfig, cancellationToken);
        }

        public int DeadlockPriority { get => _manager.DeadlockPriority; set => _manager.DeadlockPriority = value; }

        public DateTime GetZeroSessionDateTime()
        {
            return _manager.GetZeroSessionDateTime();
        }

        /// <summary>
        /// Returns whatever sequence the manager produces, with no copying or filtering here.
        /// </summary>
        public IEnumerable<IConfRepSession> GetAvailableSessionCollection()
        {
            return _manager.GetAvailableSessionCollection();
        }

        public void DeleteZeroSession()
        {
            _manager.DeleteZeroSession();
        }

        /// <summary>
        /// The session object is passed through unchanged; any checks on it happen in the inner
        /// manager.
        /// </summary>
        public void DeleteSession(IConfRepSession session)
        {
            _manager.DeleteSession(session);
        }

        public void UpdateSessionNames()
        {
            _manager.UpdateSessionNames();
        }

        /// <summary>
        /// Releases the owned ConfSessionManager.
        /// </summary>
        public void Dispose()
        {
            _manager.Dispose();
        }
    }
}
