/*
 * Hands out SQLite connections and takes them back for reuse. GetConnection wraps either an idle
 * connection or a newly created one in a PooledConnection handle, records that handle as allocated
 * and returns it. Disposing the handle moves its inner connection back to the idle list. Both
 * lists change only under one lock, so threads can take and return handles concurrently. Close
 * disposes every handle and then every idle connection, and Dispose runs Close once before marking
 * the pool disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public partial class ConnectionPool : IDisposable
    {
        private IConnectionProvider connProvider;
        protected bool isDisposed;
        private List<ISQLiteConnection> usedConnections = new List<ISQLiteConnection>();
        private List<PooledConnection> allocatedConnections = new List<PooledConnection>();
        private object p_LockObj = new object();

        public ConnectionPool(DbConnectionSettings connSet)
        {
            connProvider = new DefaultConnectionProvider(connSet);
        }

        public ConnectionPool(IConnectionProvider icp)
        {
            connProvider = icp;
        }

        public ISQLiteConnection GetConnection()
        {
            PooledConnection newConn = null;
            var lockHolder = new PoolToken();
            lock (p_LockObj)
            {
                // The oldest idle connection, at index 0, is reused first. A new one is opened
                // only when none is idle, and this happens inside the lock, so concurrent callers
                // open connections one at a time. If creation throws, neither list changes.
                if (usedConnections.Count > 0)
                {
                    newConn = new PooledConnection(this, lockHolder, usedConnections[0]);
                    usedConnections.RemoveAt(0);
                    allocatedConnections.Add(newConn);
                }
                else
                {
                    newConn = new PooledConnection(this, lockHolder, CreateConnection());
                    allocatedConnections.Add(newConn);
                }
            }
            return newConn;
        }

        private SQLiteConnectionWrapper CreateConnection()
        {
            SQLiteConnectionWrapper result = null;
            SQLiteConnection newConn = null;
            try
            {
                // newConn is held before wrapping so that it is disposed, not leaked, if the
                // wrapper constructor throws.
                newConn = connProvider.CreateConnection();
                result = new SQLiteConnectionWrapper(newConn);
            }
            catch (Exception)
            {
                if (newConn != null)
                    newConn.Dispose();
                throw;
            }

            return result;
        }

        private void ReleasePoolConnection(PooledConnection conn)
        {
            CheckDisposed();
            lock (p_LockObj)
            {
                // Remove returns false for a handle that is not allocated, so the same inner
                // connection cannot reach the idle list twice.
                if (allocatedConnections.Remove(conn))
                    usedConnections.Add(conn.GetInner());
            }
        }

        public void Close()
        {
            lock (p_LockObj)
            {
                // Disposing a handle calls ReleasePoolConnection, which re-enters this lock on the
                // same thread and removes the handle from allocatedConnections, so the loop runs
                // over a copy. Afterwards every inner connection is in usedConnections and is
                // disposed below.
                foreach (var conn in allocatedConnections.ToArray())
                    conn.Dispose();
                allocatedConnections.Clear();
                foreach (var conn in usedConnections)
                    conn.Dispose();
                usedConnections.Clear();
            }
        }

        public void CloseConnections()
        {
            lock (p_LockObj)
            {
                // Connections are closed but kept in both lists, so outstanding handles stay valid
                // and idle entries are still handed out later.
                foreach (ISQLiteConnection conn in allocatedConnections)
                    conn.Close();
                foreach (ISQLiteConnection conn in usedConnections)
                    conn.Close();
            }
        }
        // following according to msdn dispose pattern
        public void Dispose()
        {
            if (isDisposed)
                return;
            Dispose(true);
        }

        protected void CheckDisposed()
        {
            if (isDisposed)
                throw new ObjectDisposedException("ConnectionPool");
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (p_LockObj)
            {
                // Close runs before isDisposed is set because the handle releases it triggers pass
                // through CheckDisposed, which would otherwise throw.
                if (disposing)
                    Close();
                isDisposed = true;
            }
        }

        /// <summary>
        /// Handle given to callers. Each member checks the handle's own disposed flag first, so
        /// after release the handle cannot reach an inner connection that may already be lent to
        /// someone else. Dispose returns the connection to the pool rather than closing it.
        /// </summary>
        private sealed class PooledConnection : ISQLiteConnection
        {
            private readonly ConnectionPool connPool;

            private readonly PoolToken plocker;
            private readonly ISQLiteConnection wrappedConn;
            private bool disposed;

            public PooledConnection(ConnectionPool pool, PoolToken plock, ISQLiteConnection conn)
            {
                connPool = pool;
                plocker = plock;
                wrappedConn = conn;
            }

            public ConnectionPool GetPool()
            {
                return connPool;
            }

            public PoolToken GetToken()
            {
                return plocker;
            }

            public ISQLiteConnection GetInner()
            {
                return wrappedConn;
            }

            public long LastInsertedRow
            {
                get
                {
                    CheckDisposed();
                    return GetInner().LastInsertedRow;
                }
            }

            public int Changes
            {
                get
                {
                    CheckDisposed();
                    return GetInner().Changes;
                }
            }

            public SQLiteCommand GetSqlCommand(string stmt)
            {
                CheckDisposed();
                return wrappedConn.GetSqlCommand(stmt);
            }

            public SQLiteCommand GetSqlCommand()
            {
                CheckDisposed();
                return wrappedConn.GetSqlCommand();
            }

            public ITransaction BeginTransaction()
            {
                CheckDisposed();
                return wrappedConn.BeginTransaction();
            }

            public void Cancel()
            {
                CheckDisposed();
                wrappedConn.Cancel();
            }

            public void Close()
            {
                CheckDisposed();
                wrappedConn.Close();
            }

            private void CheckDisposed()
            {
                if (disposed)
                    throw new ObjectDisposedException("PooledConnection");
            }

            protected void ReleaseConnection(bool disposing)
            {
                // The flag is set only after the pool accepts the release. If the pool is already
                // disposed, ObjectDisposedException propagates and the handle stays unreleased.
                if (!disposed)
                {
                    GetPool().ReleasePoolConnection(this);
                    disposed = true;
                }
            }

            public void Dispose()
            {
                ReleaseConnection(true);
            }
        }
    }
}
