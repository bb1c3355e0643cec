/*
 * Stores Azure AD audit events in a SQLite file and reads them back. A private constructor opens
 * one connection and runs a setup callback: CreateRepository creates the folder and the tables,
 * while OpenRepository runs nothing. AddAdAuditEvent and UdateMatchedEvent share a single
 * transaction in _transaction, started by whichever runs first and kept open across calls until
 * Commit. Reads use the bare connection, but a failed read, write or index build still rolls back
 * that pending transaction through ReleaseTransaction. Dispose closes the connection.
 */
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Utils.SQLite;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Diagnostics;
using Ellavan.O365.AzureAd.EventChangeMatching;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.ManagementApi.Storage
{
    internal class MapiAdDbRepository : IAdAuditEventReader<ProcessingAdAuditEvent>, IDisposable
    {
        /// <summary>
        /// Opened in the constructor and kept open for the repository's lifetime; every helper call
        /// in this class runs on it.
        /// </summary>
        private readonly SQLiteConnection _connection;
        /// <summary>
        /// Null means no open transaction. It is created lazily by the first write, so several
        /// writes are batched until Commit or ReleaseTransaction ends it and sets it back to null.
        /// </summary>
        private DbTransaction _transaction;

        public string DbFileName
        {
            get { return _dbFileName; }
        }

        private readonly string _dbFileName;

        /// <summary>
        /// Filled on the first GetOperationsProps call and never refreshed afterwards.
        /// </summary>
        private Dictionary<int, string> _OperationProps;
        
        /// <summary>
        /// _dbFileName is assigned only after the connection opens and createDb succeeds. Any
        /// failure is traced with the file name and rethrown, so the caller never gets a half-built
        /// repository.
        /// </summary>
        private MapiAdDbRepository(string fileName, Action<DbConnection> createDb)
        {
            string connString = null;
            try
            {
                connString = DbCommonHelper.MakeConnectionString(fileName);
                Trace.TraceInformation(Resources.MapiAdMessages.DataBaseOpenning, connString);

                _connection = new SQLiteConnection(connString);
                _connection.Open();
                createDb(_connection);

                _dbFileName = fileName;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Resources.MapiAdErrors.FailConnect, fileName, ex);
                throw;
            }
        }

        public static MapiAdDbRepository CreateRepository(string fileName)
        {
            // The parent folder must exist before SQLite can create the database file.
            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(fileName));
            return new MapiAdDbRepository(fileName, db =>
            {
                AdEventDatabaseHelper.CreateTables(db);
                AdLinkedEventDatabaseHelper.CreateTables(db);
            });
        }

        public static MapiAdDbRepository OpenRepository(string fileName)
        {
            string _fileName = fileName;
            // The empty callback means the tables are assumed to already exist in the file.
            return new MapiAdDbRepository(_fileName, db =>
            {

            });
        }

        /// <summary>
        /// Routes the event to the linked or single table. A failure is traced, the whole
        /// pending transaction is rolled back and the exception is rethrown to the caller.
        /// </summary>
        public void AddAdAuditEvent(MaapiAzureAdEvent adEvent)
        {
            int? id = null;
            try
            {
                if (_transaction == null)
                {
                    _transaction = _connection.BeginTransaction();
                }

                if (AdEventMatchingServices.IsLinkedEvent(adEvent))
                {
                    id = AdLinkedEventDatabaseHelper.Insert(_connection, _transaction, adEvent);
                }
                else
                {
                    id = AdEventDatabaseHelper.Insert(_connection, _transaction, adEvent);
                }

                // A null id is only traced: no exception is thrown and the transaction stays open
                // for later writes.
                if (!id.HasValue)
                {
                    Trace.TraceError(Resources.MapiAdErrors.AddToDbFail, adEvent.Id);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.AddToDbFail, e);
                ReleaseTransaction();
                throw;
            }
        }

        /// <summary>
        /// Indexes are created outside the shared transaction. Errors are traced and swallowed
        /// here, yet any uncommitted inserts are still rolled back.
        /// </summary>
        public void ImproveDataRetrieve()
        {
            try
            {
                AdEventDatabaseHelper.CreateIndexes(_connection);
                AdLinkedEventDatabaseHelper.CreateIndexes(_connection);
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbCreatingIndexesFail, e);
                ReleaseTransaction();
            }
        }

        public IEnumerable<ProcessingAdAuditEvent> GetLinkedEvents(Guid subscriptionID, Guid objectId, MaapiAzureAdOperation operation, DateTime fromDate, DateTime toDate, bool UMT)
        {
            try
            {
                return AdLinkedEventDatabaseHelper.GetEvents(_connection, subscriptionID, objectId, operation, fromDate, toDate, UMT);
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbSelectingLinkedEventsFail, e);
                // A failed read also discards uncommitted writes, because ReleaseTransaction rolls
                // back the shared transaction.
                ReleaseTransaction();
                throw;
            }
        }

        public IEnumerable<ProcessingAdAuditEvent> GetEvents(Guid subscriptionID, MaapiAzureAdOperation operation, DateTime fromDate, DateTime toDate, bool UMT)
        {
            try
            {
                return AdEventDatabaseHelper.GetEvents(_connection, subscriptionID, operation, fromDate, toDate, UMT);
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbSelectingFail, e);
                ReleaseTransaction();
                throw;
            }
        }

        public IEnumerable<ProcessingAdAuditEvent> GetEvents(Guid subscriptionID, MaapiAzureAdOperation operation, bool p)
        {
            try
            {
                return AdEventDatabaseHelper.GetEvents(_connection, subscriptionID, operation, p);
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbSelectingFail, e);
                ReleaseTransaction();
                throw;
            }
        }

        public IEnumerable<ProcessingAdAuditEvent> GetEvents(string subscriptionId, string operation, MaapiAzureAdOperation operationMaapi, DateTime fromDate, DateTime toDate, bool UMT)
        {
            try
            {
                return AdEventDatabaseHelper.GetEvents(_connection, subscriptionId, operation, operationMaapi, fromDate, toDate, UMT);
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbSelectingFail, e);
                ReleaseTransaction();
                throw;
            }
        }

        /// <summary>
        /// Loads the property-name map once from the database; every later call returns the same
        /// dictionary.
        /// </summary>
        private Dictionary<int, string> GetOperationsProps()
        {
            if (this._OperationProps == null)
                this._OperationProps = AdEventDatabaseHelper.SelectPropNames(this._connection);
            return this._OperationProps;
        }

        /// <summary>
        /// GetAllEvents is an iterator, so its queries run only when the caller enumerates the
        /// result, after this try block has already returned.
        /// </summary>
        public IEnumerable<ProcessingAdAuditEvent> GetEvents(bool UMT)
        {
            try
            {
                return GetAllEvents(UMT);
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbSelectingFail, e);
                ReleaseTransaction();
                throw;
            }
        }

        /// <summary>
        /// Yields events from the single-event table first, using the cached property names, then
        /// events from the linked table.
        /// </summary>
        private IEnumerable<ProcessingAdAuditEvent> GetAllEvents(bool UMT)
        {
            foreach (var evt in AdEventDatabaseHelper.GetEvents(_connection, UMT, GetOperationsProps()))
                yield return evt;

            foreach (var evt in AdLinkedEventDatabaseHelper.GetEvents(_connection, UMT))
                yield return evt;
        }

        /// <summary>
        /// Chooses the table with the same IsLinkedEvent test that AddAdAuditEvent uses, applied to
        /// evt.Event, and marks row evt.Id inside the shared transaction.
        /// </summary>
        public void UdateMatchedEvent(ProcessingAdAuditEvent evt)
        {
            try
            {
                if (_transaction == null)
                {
                    _transaction = _connection.BeginTransaction();
                }

                if (AdEventMatchingServices.IsLinkedEvent(evt.Event))
                {
                    AdLinkedEventDatabaseHelper.UdateMatched(_connection, _transaction, evt.Id);
                }
                else
                {
                    AdEventDatabaseHelper.UdateMatched(_connection, _transaction, evt.Id);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbUpdateFail, e);
                ReleaseTransaction();
                throw;
            }
        }
        
        /// <summary>
        /// Rollback and dispose are skipped when no transaction is open. Their errors are traced
        /// rather than thrown, so the caller's own rethrow carries the original exception. The
        /// field is always cleared, so the next write starts a fresh transaction.
        /// </summary>
        private void ReleaseTransaction()
        {
            try
            {
                _transaction?.Rollback();
                _transaction?.Dispose();
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.MapiAdErrors.DbRollBackFail, e);
            }
            _transaction = null;
        }

        /// <summary>
        /// Does nothing when no transaction is open. If the commit throws, the finally block still
        /// disposes and clears the transaction, so a second Commit has nothing to commit.
        /// </summary>
        public void Commit()
        {
            try
            {
                _transaction?.Commit();
            }
            catch (Exception ex)
            {
                Trace.TraceError(Resources.MapiAdErrors.AddToDbFail, _connection.Database, ex);
                throw;
            }
            finally
            {
                try
                {
                    _transaction?.Dispose();
                }
                catch (Exception e)
                {
                    Trace.TraceError(Resources.MapiAdErrors.DbDisposeFail, e);
                }
                _transaction = null;
            }
        }

        /// <summary>
        /// Closes only the connection; an open _transaction is not committed here.
        /// </summary>
        public void Dispose() => _connection?.Close();
    }

    /// <summary>
    /// Mutable holder pairing a row id and a matched flag with an event.
    /// </summary>
    public class ProcessingAalAuditEvent
    {
        public int Id { get => _id; set => _id = value; }
        public bool Matched { get => _matched; set => _matched = value; }
        public MaapiAzureAdEvent Type { get => _type; set => _type = value; }

        private int _id;
        private bool _matched;
        private MaapiAzureAdEvent _type;
    }

    /// <summary>
    /// Row returned by the repository's reads. Id is the key that UdateMatchedEvent updates, and
    /// Event decides which table that update goes to.
    /// </summary>
    class ProcessingAdAuditEvent
    {
        public int Id { get => _id; set => _id = value; }
        public MaapiAzureAdEvent Event { get => _event; set => _event = value; }
        public MaapiProperty PropertyMatchedByValue { get => _PropertyMatchedByValue; set => _PropertyMatchedByValue = value; }

        private int _id;
        private MaapiAzureAdEvent _event;
        private MaapiProperty _PropertyMatchedByValue;

    }
}
