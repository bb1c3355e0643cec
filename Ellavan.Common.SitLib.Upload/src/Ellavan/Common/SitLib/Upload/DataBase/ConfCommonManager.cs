/*
 * Base for managers that hold one database operator of type T, which the subclass constructor
 * assigns to dbOperator. Work is run through InvokeHelper, which uses the supplied dispatcher or
 * runs the action inline. On failure, InvokeHelper raises the token's cancellation exception when
 * cancellation was requested and otherwise rethrows the original error. When a token is given, a
 * thread-pool wait calls Cancel on the operator once the token's wait handle is signalled. Dispose
 * closes the connection and removes that wait.
 */
using System;
using System.Linq;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;
using System.Threading;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    /// Represents a common layer from which subclasses must derive.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ConfCommonManager<T> : IDisposable where T : ICommonDatabaseOperator
    {
        /// <summary>
        /// Null until the subclass constructor assigns it; DeadlockPriority and Dispose dereference
        /// it without a check.
        /// </summary>
        protected T dbOperator;

        private readonly RegisteredWaitHandle copHandle = null;
        protected readonly ITraceLogger trace;
        protected readonly ICancellationToken cancellationToken;
        protected readonly Action<Action> dispatcher;
        protected readonly string connectionString;
        protected readonly int connectionTimeout;
        protected readonly int operationTimeout;

        public ConfCommonManager(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace)
        {
            this.connectionString = connectionString;
            this.dispatcher = iicp;
            this.trace = trace;
            this.connectionTimeout = connectionTimeout;
            this.operationTimeout = operationTimeout;
        }
        public ConfCommonManager(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace, ICancellationToken cancellationToken)
            : this(connectionString, iicp, connectionTimeout, operationTimeout, trace)
        {
            this.cancellationToken = cancellationToken;
            // Registered in the base constructor, before the subclass sets dbOperator, so the
            // callback checks for null. An already-signalled handle could fire before assignment,
            // which is why ConfDbManager checks IsCancellationRequested afterwards. With an
            // infinite timeout and executeOnlyOnce true, the callback runs at most once.
            this.copHandle = ThreadPool.RegisterWaitForSingleObject(
                cancellationToken.WaitHandle,
            (a,i) => { if (dbOperator != null) dbOperator.Cancel(); }, null, Timeout.Infinite, true);
        }

        /// <summary>
        /// Gets or sets deadlock priority.
        /// </summary>
        /// <value>Value from range [-10, 10] (n.b.: 10 >= HIGH > NORMAL > LOW
        /// >= -10).</value>
        public int DeadlockPriority
        {
            get
            {
                return this.dbOperator.DeadlockPriority;
            }

            set
            {
                this.dbOperator.DeadlockPriority = value;
            }
        }

        /// <summary>
        /// ThrowIfCancellationRequested throws only when cancellation was requested. In that case a
        /// cancel-induced database error surfaces as a cancellation; otherwise the original
        /// exception is rethrown with its stack.
        /// </summary>
        protected void InvokeHelper(Action a)
        {
            try
            {
                if (dispatcher != null)
                {
                    dispatcher(a);
                }
                else
                {
                    a();
                }
            }
            catch (Exception)
            {
                if (cancellationToken != null)
                    cancellationToken.ThrowIfCancellationRequested();
                throw;
            }

        }

        #region IDisposable Implementation

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Errors from closing the connection are swallowed. The wait registration is removed even
        /// when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.dbOperator.CloseConnection();
                }
                catch (Exception) { } // skip connection closing errors
            }
            if (copHandle != null)
            {
                copHandle.Unregister(null);
            }

        }

        #endregion
    }
}
