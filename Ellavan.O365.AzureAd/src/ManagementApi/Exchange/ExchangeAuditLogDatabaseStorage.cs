/*
 * Stores Exchange audit events in a SQLite file. Each event is one EXO_AUDIT_LOG row, and its
 * named, multi-value parameters are spread over a names table, a strings table keyed by the log
 * row ID, and a link table that joins each string to its name. Add and PerformRetention write
 * inside one transaction that is opened on demand and kept until Commit or Rollback. Reads run on
 * the open connection and rebuild events with their parameters. The schema is created on the first
 * Add, and reads return nothing while the database file does not exist. _events caches name IDs
 * across Adds and is emptied on Rollback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Ellavan.AuditCoreHelpers;
using Ellavan.O365.AzureAd.Utils.SQLite;

namespace Ellavan.O365.AzureAd.ManagementApi.Exchange
{
    public class ExchangeAuditLogDatabaseStorage : IDisposable
    {
        /// <summary>
        /// Owned only when the public constructor creates it; Dispose releases it only in that
        /// case.
        /// </summary>
        private SQLiteConnection _connection;
        /// <summary>
        /// Pending write transaction shared by Add and PerformRetention; null when none is open.
        /// </summary>
        private SQLiteTransaction _transaction;
        private SQLiteConnectionStringBuilder _connectionStringBuilder;
        /// <summary>
        /// Cache of parameter name to its ID in EXO_AUDIT_PARAMETERS_NAMES_REFERENCE, compared
        /// case-insensitively; loaded from the table on the first lookup and extended by each
        /// insert.
        /// </summary>
        private readonly Dictionary<string, int> _events = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private bool _canDisposeConnection;
        private bool _isDisposed;
        /// <summary>
        /// Set once the CREATE script has run, so _InitStorage does the folder and schema work once
        /// per instance.
        /// </summary>
        private bool _hasBeenInit;

        // Lost from the tree (ExchangeAuditLogStorageFactory's form): a storage that owns its
        // connection; the connection opens on first use.
        public ExchangeAuditLogDatabaseStorage(string connectionString)
            : this(new SQLiteConnection(connectionString), true)
        {
        }

        private ExchangeAuditLogDatabaseStorage(SQLiteConnection connection, bool canDisposeConnection)
        {
            _connection = connection;
            // Parsing the connection string lets Name report the data source without opening the
            // connection.
            _connectionStringBuilder = new SQLiteConnectionStringBuilder(connection.ConnectionString);
            _canDisposeConnection = canDisposeConnection;
        }

        /// <summary>
        /// EventId in the strings table holds the integer ID of a log row, not the GUID EventId
        /// column. IF NOT EXISTS lets the script run against an existing file without changing it.
        /// </summary>
        private static readonly string CREATE_STORAGE_TABLE_QUERY = @"
            CREATE TABLE IF NOT EXISTS 'EXO_AUDIT_LOG' (
                ID INTEGER PRIMARY KEY AUTOINCREMENT,
                EventId CHAR(36) NOT NULL,
                TimeGenerated DATETIME,
                TimeWritten DATETIME NOT NULL,
                Operation VARCHAR(64) NOT NULL,
                OrganizationId CHAR(36) NOT NULL,
                RecordType INT NOT NULL,
                ResultStatus BOOLEAN NOT NULL,
                UserKey VARCHAR NOT NULL,
                UserType INT NOT NULL,
                ObjectId VARCHAR KEY NOT NULL,
                UserId VARCHAR NOT NULL,
                ExternalAccess BOOLEAN NOT NULL,
                OrganizationName VARCHAR NOT NULL,
                OriginatingServer VARCHAR NOT NULL
            );
            CREATE TABLE IF NOT EXISTS 'EXO_AUDIT_PARAMETERS_STRINGS' (
                ID INTEGER PRIMARY KEY AUTOINCREMENT,
                EventId INT NOT NULL,
                Value VARCHAR NOT NULL
            );
            CREATE TABLE IF NOT EXISTS 'EXO_AUDIT_PARAMETERS_NAMES_REFERENCE' (
                ID INTEGER PRIMARY KEY AUTOINCREMENT,
                Name VARCHAR NOT NULL
            );
            CREATE TABLE IF NOT EXISTS 'EXO_AUDIT_PARAMETERS_REFERENCE_TO_STRINGS' (
                ID INTEGER PRIMARY KEY AUTOINCREMENT,
                ReferenceID INT NOT NULL,
                StringID INT NOT NULL
            );
            CREATE INDEX IF NOT EXISTS 'EXO_AUDIT_LOG_INDEX' ON 'EXO_AUDIT_LOG' (ObjectId);
            CREATE INDEX IF NOT EXISTS 'EXO_AUDIT_PARAMETERS_REFERENCE_INDEX' ON 'EXO_AUDIT_PARAMETERS_REFERENCE_TO_STRINGS' (ReferenceID); ";

        /// <summary>
        /// The second statement returns the new row's ID, which ExecuteScalar hands back to link
        /// the event's parameters to it.
        /// </summary>
        private static readonly string INSERT_STORAGE_TABLE_QUERY = @"
            INSERT INTO 'EXO_AUDIT_LOG' (EventId, TimeGenerated, TimeWritten, Operation, OrganizationId, RecordType, ResultStatus, UserKey, UserType, ObjectId, UserId, ExternalAccess, OrganizationName, OriginatingServer) VALUES (@EventId, @TimeGenerated, @TimeWritten, @Operation, @OrganizationId, @RecordType, @ResultStatus, @UserKey, @UserType, @ObjectId, @UserId, @ExternalAccess, @OrganizationName, @OriginatingServer);
            SELECT last_insert_rowid();";

        private static readonly string FIND_EVENTS_QUERY_TEMPLATE = @"
            SELECT *
            FROM EXO_AUDIT_LOG
            WHERE {0}";

        /// <summary>
        /// One result row per stored value: the strings of one log row ID, each joined through the
        /// link table to its parameter name.
        /// </summary>
        private static readonly string SELECT_EVENT_PARAMETERS_QUERY = @"
            SELECT NamesReference.NAME, ParametersStrings.VALUE
            FROM EXO_AUDIT_PARAMETERS_STRINGS AS ParametersStrings
            INNER JOIN EXO_AUDIT_PARAMETERS_REFERENCE_TO_STRINGS AS Reference
            ON ParametersStrings.ID = Reference.StringID
            LEFT JOIN EXO_AUDIT_PARAMETERS_NAMES_REFERENCE AS NamesReference
            ON Reference.ReferenceID = NamesReference.ID
            WHERE ParametersStrings.EventID = @EventId";

        private static readonly string FIND_BY_EVENT_ID_QUERY = string.Format(FIND_EVENTS_QUERY_TEMPLATE, "EventId = @EventId");

        /// <summary>
        /// Matches the exact ObjectId or any ObjectId ending in it; for example "Box1" matches
        /// "Box1" and "a/b/Box1". Any % or _ in the given value also act as LIKE wildcards.
        /// </summary>
        private static readonly string FIND_BY_OBJECT_ID_QUERY = string.Format(FIND_EVENTS_QUERY_TEMPLATE, "(ObjectId = @ObjectId OR ObjectId LIKE @ObjectIdPattern)");

        /// <summary>
        /// Both ends of the range are inclusive.
        /// </summary>
        private static readonly string FIND_BY_OBJECT_ID_AND_TIME_RANGE_QUERY = string.Concat(FIND_BY_OBJECT_ID_QUERY, @"
            AND TimeWritten >= @From AND TimeWritten <= @To");

        private static readonly string INSERT_ALL_STRING_NAMES_QUERY = @"
            INSERT INTO EXO_AUDIT_PARAMETERS_NAMES_REFERENCE(NAME) VALUES(@Name);
            SELECT last_insert_rowid();";

        private static readonly string SELECT_ALL_STRING_PARAMETER_NAME_REFERENCE_QUERY = @"SELECT ID, NAME FROM EXO_AUDIT_PARAMETERS_NAMES_REFERENCE;";

        /// <summary>
        /// The second statement uses last_insert_rowid() from the first, so the link points to the
        /// string just inserted; the two must stay in this order.
        /// </summary>
        private static readonly string INSERT_ALL_STRING_PARAMETERS_TO_STRINGS_NAME_REFERENCES_QUERY = @"
            INSERT INTO EXO_AUDIT_PARAMETERS_STRINGS (EventId, Value) VALUES(@EventId, @Value);
            INSERT INTO EXO_AUDIT_PARAMETERS_REFERENCE_TO_STRINGS (ReferenceID, StringID) VALUES(@ReferenceId, last_insert_rowid());";

        /// <summary>
        /// Log rows are deleted first, then parameter strings and links that no longer have a log row.
        /// </summary>
        private static readonly string RETENTION_QUERY = @"
            DELETE FROM EXO_AUDIT_LOG WHERE TimeWritten <= @RetentionDate;
            DELETE FROM EXO_AUDIT_PARAMETERS_STRINGS WHERE EventId NOT IN (SELECT ID FROM EXO_AUDIT_LOG);
            DELETE FROM EXO_AUDIT_PARAMETERS_REFERENCE_TO_STRINGS WHERE StringID NOT IN (SELECT ID FROM EXO_AUDIT_PARAMETERS_STRINGS);";

        /// <summary>
        /// The data source doubles as the file path for the existence check and the folder
        /// creation.
        /// </summary>
        public string Name => _connectionStringBuilder.DataSource;

        /// <summary>
        /// The first call creates the schema. Rows written here are not lasting until Commit.
        /// </summary>
        public void Add(MaapiExchangeEvent evt)
        {
            _InitStorage();

            if (_transaction == null)
            {
                _transaction = _connection.BeginTransaction();
            }

            INSERT_EVENT(evt, _events, _connection, _transaction);
        }

        /// <summary>
        /// Returns null when the file does not exist or no row has this GUID; if several rows share
        /// it, the first one read is returned.
        /// </summary>
        public MaapiExchangeEvent GetByEventId(Guid eventId)
        {
            ThrowHelper.ThrowIfDisposed(_isDisposed, this);

            if (!_ExistsStorage())
            {
                return null;
            }

            _OpenConnectionIfRequired();

            using (var command = new SQLiteCommand(_connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = FIND_BY_EVENT_ID_QUERY;
                command.Parameters.Add(_CreateParameter("@EventId", System.Data.DbType.Guid, eventId));

                return _GetEvents(_connection, command).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns an empty collection when the file does not exist.
        /// </summary>
        public Collection<MaapiExchangeEvent> GetByObjectId(string objectId)
        {
            ThrowHelper.ThrowIfDisposed(_isDisposed, this);

            if (!_ExistsStorage())
            {
                return new Collection<MaapiExchangeEvent>();
            }

            _OpenConnectionIfRequired();

            using (var command = new SQLiteCommand(_connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = FIND_BY_OBJECT_ID_QUERY;
                command.Parameters.Add(_CreateParameter("@ObjectId", System.Data.DbType.String, objectId));
                command.Parameters.Add(_CreateParameter("@ObjectIdPattern", System.Data.DbType.String, "%" + objectId));

                return _GetEvents(_connection, command);
            }
        }

        public Collection<MaapiExchangeEvent> GetByObjectId(string objectId, DateTime from, DateTime to)
        {
            ThrowHelper.ThrowIfDisposed(_isDisposed, this);

            if (!_ExistsStorage())
            {
                return new Collection<MaapiExchangeEvent>();
            }

            _OpenConnectionIfRequired();

            using (var command = new SQLiteCommand(_connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = FIND_BY_OBJECT_ID_AND_TIME_RANGE_QUERY;
                command.Parameters.Add(_CreateParameter("@ObjectId", System.Data.DbType.String, objectId));
                command.Parameters.Add(_CreateParameter("@ObjectIdPattern", System.Data.DbType.String, "%" + objectId));
                // Bounds are converted to UTC to match the UTC times INSERT_EVENT writes.
                command.Parameters.Add(_CreateParameter("@From", System.Data.DbType.DateTime, from.ToUniversalTime()));
                command.Parameters.Add(_CreateParameter("@To", System.Data.DbType.DateTime, to.ToUniversalTime()));

                return _GetEvents(_connection, command);
            }
        }

        /// <summary>
        /// Reads every matching log row first and disposes the reader, then runs one parameter
        /// query per event on the same connection. Rows are keyed by their integer ID, which the
        /// parameter query needs.
        /// </summary>
        private static Collection<MaapiExchangeEvent> _GetEvents(SQLiteConnection connection, SQLiteCommand command)
        {
            var retrievedEvents = new Dictionary<int, MaapiExchangeEvent>();

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    int eventId;

                    var audit = _ExtractEvent(reader, out eventId);
                    retrievedEvents.Add(eventId, audit);
                }
            }

            foreach (var item in retrievedEvents)
            {
                item.Value.Parameters.AddRange(_GetParameters(item.Key, connection));
            }

            var storage = new Collection<MaapiExchangeEvent>();
            foreach (var item in retrievedEvents.Values)
            {
                storage.Add(item);
            }
            return storage;
        }

        /// <summary>
        /// SELECT * returns columns in CREATE TABLE order, so these ordinals follow that order.
        /// NULLs get defaults (for example a NULL RecordType becomes ExchangeAdmin), and times are
        /// marked UTC because they were stored as UTC.
        /// </summary>
        private static MaapiExchangeEvent _ExtractEvent(DbDataReader reader, out int eventId)
        {
            eventId = reader.GetInt32(0);
            var audit = new MaapiExchangeEvent
            {
                Id = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1),
                TimeGenerated = reader.IsDBNull(2) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc),
                TimeWritten = reader.IsDBNull(3) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(3), DateTimeKind.Utc),
                Operation = reader.IsDBNull(4) ? null : reader.GetString(4),
                OrganizationId = reader.IsDBNull(5) ? Guid.Empty : reader.GetGuid(5),
                RecordType = (AuditLogRecordType)(reader.IsDBNull(6) ? (int)AuditLogRecordType.ExchangeAdmin : reader.GetInt32(6)),
                ResultStatus = reader.IsDBNull(7) ? true : reader.GetBoolean(7),
                UserKey = reader.IsDBNull(8) ? null : reader.GetString(8),
                UserType = (UserType)(reader.IsDBNull(9) ? (int)UserType.Regular : reader.GetInt32(9)),
                ObjectId = reader.IsDBNull(10) ? null : reader.GetString(10),
                UserId = reader.IsDBNull(11) ? null : reader.GetString(11),
                ExternalAccess = reader.IsDBNull(12) ? false : reader.GetBoolean(12),
                OrganizationName = reader.IsDBNull(13) ? null : reader.GetString(13),
                OriginatingServer = reader.IsDBNull(14) ? null : reader.GetString(14)
            };

            return audit;
        }

        /// <summary>
        /// Groups value rows by name without regard to case. Example: rows (Name, x), (name, y),
        /// (Id, z) give Name with [x, y] and Id with [z]; the name's spelling comes from the first
        /// row seen.
        /// </summary>
        private static ICollection<MaapiProperty> _GetParameters(int eventId, SQLiteConnection connection)
        {
            var parameters = new Dictionary<string, MaapiProperty>(StringComparer.OrdinalIgnoreCase);
            using (var command = connection.CreateCommand())
            {
                command.CommandText = SELECT_EVENT_PARAMETERS_QUERY;
                command.Parameters.Add(_CreateParameter("@EventId", System.Data.DbType.Int32, eventId));

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var nameReference = reader.GetString(0);
                        MaapiProperty itemParameter;
                        if (!parameters.TryGetValue(nameReference, out itemParameter))
                        {
                            itemParameter = new MaapiProperty
                            {
                                Name = nameReference
                            };

                            parameters.Add(nameReference, itemParameter);
                        }

                        itemParameter.CurrentValue.Add(reader.GetString(1));
                    }
                }
            }
            return parameters.Values;
        }

        /// <summary>
        /// Does nothing without an open transaction. Resetting the field lets the next Add open a
        /// new one, and the name cache stays valid because its rows are now kept.
        /// </summary>
        public void Commit()
        {
            ThrowHelper.ThrowIfDisposed(_isDisposed, this);

            _transaction?.Commit();
            _transaction = null;
        }
        /// <summary>
        /// Names inserted during the discarded transaction no longer exist, so the cache is cleared
        /// and reloaded from the table on the next lookup.
        /// </summary>
        public void Rollback()
        {
            ThrowHelper.ThrowIfDisposed(_isDisposed, this);

            _transaction?.Rollback();
            _transaction = null;
            _events.Clear();
        }

        /// <summary>
        /// Joins the same pending transaction as Add, so deletions and inserts are committed or
        /// rolled back together; the order of the deletes is set by RETENTION_QUERY.
        /// </summary>
        public void PerformRetention(DateTime retentionDate)
        {
            ThrowHelper.ThrowIfDisposed(_isDisposed, this);

            if (_transaction == null)
            {
                _transaction = _connection.BeginTransaction();
            }

            var dateTimeRetentionDate = _CreateParameter("@RetentionDate", System.Data.DbType.DateTime, retentionDate);
            DbCommonHelper.ExecuteNonQuery(_connection, _transaction, RETENTION_QUERY, dateTimeRetentionDate);
        }

        /// <summary>
        /// Creates the parent folder of the data source path first; a bare file name has no folder
        /// part, so nothing is created.
        /// </summary>
        private void _InitStorage()
        {
            if (_hasBeenInit)
            {
                return;
            }

            var dbFileFolder = Path.GetDirectoryName(Name);
            if (!string.IsNullOrEmpty(dbFileFolder) && !Directory.Exists(dbFileFolder))
            {
                Directory.CreateDirectory(dbFileFolder);
            }

            _OpenConnectionIfRequired();
            DbCommonHelper.ExecuteNonQuery(_connection, CREATE_STORAGE_TABLE_QUERY);

            _hasBeenInit = true;
        }

        /// <summary>
        /// Only checks that the file exists, not that the tables are present.
        /// </summary>
        private bool _ExistsStorage()
        {
            return File.Exists(Name);
        }

        private static SQLiteParameter _CreateParameter(string name, System.Data.DbType type, object value)
        {
            return new SQLiteParameter(name, type)
            {
                Value = value
            };
        }
        private void _OpenConnectionIfRequired()
        {
            if (_connection.State != System.Data.ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        /// <summary>
        /// Returns the new log row ID. Times go through ToUniversalTime, so Local values are
        /// converted, Unspecified values are treated as local, and Utc values are kept as they are.
        /// </summary>
        private static int INSERT_EVENT(MaapiExchangeEvent evt, IDictionary<string, int> dbReferences, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            var creationTime = evt.TimeGenerated;
            var lastEventTime = evt.TimeWritten;

            var parameters = new List<DbParameter>
                {
                     _CreateParameter("@EventId", System.Data.DbType.Guid, evt.Id),
                     _CreateParameter("@TimeGenerated", System.Data.DbType.DateTime, creationTime.ToUniversalTime()),
                     _CreateParameter("@TimeWritten", System.Data.DbType.DateTime, lastEventTime.ToUniversalTime()),
                     _CreateParameter("@Operation", System.Data.DbType.String, evt.Operation),
                     _CreateParameter("@OrganizationId", System.Data.DbType.Guid, evt.OrganizationId),
                     _CreateParameter("@RecordType", System.Data.DbType.Int32, (int)evt.RecordType),
                     _CreateParameter("@ResultStatus", System.Data.DbType.Boolean, evt.ResultStatus),
                     _CreateParameter("@UserKey", System.Data.DbType.String, evt.UserKey),
                     _CreateParameter("@UserType", System.Data.DbType.Int32, (int)evt.UserType),
                     _CreateParameter("@ObjectId", System.Data.DbType.String, evt.ObjectId),
                     _CreateParameter("@UserId", System.Data.DbType.String, evt.UserId),
                     _CreateParameter("@ExternalAccess", System.Data.DbType.Boolean, evt.ExternalAccess),
                     _CreateParameter("@OrganizationName", System.Data.DbType.String, evt.OrganizationName),
                     _CreateParameter("@OriginatingServer", System.Data.DbType.String, evt.OriginatingServer)
                };

            var result = DbCommonHelper.ExecuteScalar(connection, transaction, INSERT_STORAGE_TABLE_QUERY, parameters.ToArray());
            var auditIndex = Convert.ToInt32(result);

            // Each parameter is stored under the row ID just returned, and this ID is what
            // _GetParameters queries by.
            foreach (var parameter in evt.Parameters)
            {
                _InsertParameters(parameter, auditIndex, dbReferences, connection, transaction);
            }

            return auditIndex;
        }

        /// <summary>
        /// The name is ensured in the cache before its values are written, so the
        /// dbReferences[parameter.Name] lookup finds it. Example: a parameter with values [x, y]
        /// adds two string rows and two link rows.
        /// </summary>
        private static void _InsertParameters(MaapiProperty parameter, int auditIndex, IDictionary<string, int> dbReferences, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            _InsertNameRef(parameter.Name, dbReferences, connection, transaction);

            foreach (var value in parameter.CurrentValue)
            {
                _InsertStringParameter_To_StringReferences_To_ParametersReferncesNames(value, dbReferences[parameter.Name], auditIndex, connection, transaction);
            }
        }

        private static void _InsertNameRef(string name, IDictionary<string, int> references, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            // An empty cache is filled from the table first. If the table is empty too, the cache
            // stays empty and the load runs again on the next call, until a name is inserted.
            if (!references.Any())
            {
                _SelectAllParameterNamesReferences(references, connection);
            }

            int referenceId;
            // Because the cache compares without regard to case, "Identity" and "identity" share
            // one name row.
            if (references.TryGetValue(name, out referenceId))
            {
                return;
            }

            var nameDbParameter = _CreateParameter("@Name", System.Data.DbType.String, name);
            // Runs in the caller's transaction; Rollback clears the cache so no id of a row that
            // was never kept stays in it.
            var result = DbCommonHelper.ExecuteScalar(connection, transaction, INSERT_ALL_STRING_NAMES_QUERY, nameDbParameter);
            var id = Convert.ToInt32(result);

            references.Add(name, id);
        }

        /// <summary>
        /// Writes one string row for the log row ID and one link row to the name ID.
        /// </summary>
        private static void _InsertStringParameter_To_StringReferences_To_ParametersReferncesNames(string value, int referenceId, int eventId, SQLiteConnection connection, SQLiteTransaction transaction)
        {
            var parameters = new List<DbParameter>
                {
                    _CreateParameter("@EventId", System.Data.DbType.Int32, eventId),
                    _CreateParameter("@ReferenceId", System.Data.DbType.Int32, referenceId),
                    _CreateParameter("@Value", System.Data.DbType.String, value)
                };

            DbCommonHelper.ExecuteScalar(connection, transaction, INSERT_ALL_STRING_PARAMETERS_TO_STRINGS_NAME_REFERENCES_QUERY, parameters.ToArray());
        }

        private static void _SelectAllParameterNamesReferences(IDictionary<string, int> references, SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(connection))
            {
                command.CommandText = SELECT_ALL_STRING_PARAMETER_NAME_REFERENCE_QUERY;
                command.CommandType = System.Data.CommandType.Text;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Dictionary.Add throws if two stored names differ only by case, since the
                        // cache ignores case.
                        references.Add(reader.GetString(1), reader.GetInt32(0));
                    }
                }
            }
        }

        /// <summary>
        /// Only an owned connection is disposed, and only then is the instance marked disposed,
        /// which makes later calls throw through ThrowHelper.
        /// </summary>
        public void Dispose()
        {
            if (_canDisposeConnection)
            {
                _connection.Dispose();
                _connection = null;
                _isDisposed = true;
            }
        }
    }
}
