// Lost from the tree; written from their caller (MapiAdDbRepository): the SQLite tables that keep
// the Management Activity API Azure AD events until the change matcher has paired them with
// changes. Single-object events and linked (membership-style) events have a table each; every row
// holds the event itself as XML, the columns the matcher selects by, and a Matched flag. Operation
// names are kept once in a names table, read back as the "operation props" dictionary.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.O365.AzureAd.Utils.SQLite;

namespace Ellavan.O365.AzureAd.ManagementApi.Storage
{
    internal static class AdEventDatabaseHelper
    {
        internal const string Table = "MAAPI_AD_EVENTS";

        private const string OperationNamesTable = "MAAPI_AD_OPERATION_NAMES";

        private static readonly XmlSerializer EventSerializer = new XmlSerializer(typeof(MaapiAzureAdEvent));

        public static void CreateTables(DbConnection connection)
        {
            CreateEventTable(connection, Table);
            DbCommonHelper.ExecuteNonQuery(connection,
                "CREATE TABLE IF NOT EXISTS '" + OperationNamesTable + "' (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL UNIQUE)");
        }

        public static void CreateIndexes(DbConnection connection)
        {
            CreateEventIndexes(connection, Table);
        }

        public static int? Insert(SQLiteConnection connection, DbTransaction transaction, MaapiAzureAdEvent adEvent)
        {
            var operationId = GetOperationId(connection, transaction, adEvent.Operation);
            return InsertRow(connection, transaction, Table, adEvent, operationId);
        }

        public static void UdateMatched(SQLiteConnection connection, DbTransaction transaction, int id)
        {
            SetMatched(connection, transaction, Table, id);
        }

        public static IEnumerable<ProcessingAdAuditEvent> GetEvents(SQLiteConnection connection, Guid objectId, MaapiAzureAdOperation operation, DateTime fromDate, DateTime toDate, bool isAll)
        {
            return Select(connection, Table,
                "ObjectGuid = @ObjectGuid AND OperationType = @OperationType AND TimeWritten >= @From AND TimeWritten <= @To",
                isAll,
                new SQLiteParameter("@ObjectGuid", objectId.ToString()),
                new SQLiteParameter("@OperationType", (int)operation),
                new SQLiteParameter("@From", ToTicks(fromDate)),
                new SQLiteParameter("@To", ToTicks(toDate)));
        }

        public static IEnumerable<ProcessingAdAuditEvent> GetEvents(SQLiteConnection connection, Guid objectId, MaapiAzureAdOperation operation, bool isAll)
        {
            return Select(connection, Table,
                "ObjectGuid = @ObjectGuid AND OperationType = @OperationType",
                isAll,
                new SQLiteParameter("@ObjectGuid", objectId.ToString()),
                new SQLiteParameter("@OperationType", (int)operation));
        }

        /// <summary>
        /// The MAAPI Azure AD events carry no object type, so only the object path (the event's
        /// ObjectId) selects; objectType is not used.
        /// </summary>
        public static IEnumerable<ProcessingAdAuditEvent> GetEvents(SQLiteConnection connection, string objectType, string objectPath, MaapiAzureAdOperation operation, DateTime fromDate, DateTime toDate, bool isAll)
        {
            return Select(connection, Table,
                "ObjectPath = @ObjectPath COLLATE NOCASE AND OperationType = @OperationType AND TimeWritten >= @From AND TimeWritten <= @To",
                isAll,
                new SQLiteParameter("@ObjectPath", objectPath ?? string.Empty),
                new SQLiteParameter("@OperationType", (int)operation),
                new SQLiteParameter("@From", ToTicks(fromDate)),
                new SQLiteParameter("@To", ToTicks(toDate)));
        }

        /// <summary>
        /// Every stored event (only the unmatched ones unless isAll), with its operation name set
        /// from the names table.
        /// </summary>
        public static IEnumerable<ProcessingAdAuditEvent> GetEvents(SQLiteConnection connection, bool isAll, Dictionary<int, string> operationNames)
        {
            var result = new List<ProcessingAdAuditEvent>();
            using (var command = new SQLiteCommand(
                "SELECT Id, OperationId, Data FROM '" + Table + "'" + (isAll ? string.Empty : " WHERE Matched = 0") + " ORDER BY TimeWritten, Id",
                connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var evt = Deserialize(reader.GetString(2));
                    if (!reader.IsDBNull(1) && operationNames.TryGetValue(Convert.ToInt32(reader.GetValue(1)), out var name))
                        evt.Operation = name;
                    result.Add(new ProcessingAdAuditEvent { Id = Convert.ToInt32(reader.GetValue(0)), Event = evt });
                }
            }
            return result;
        }

        public static Dictionary<int, string> SelectPropNames(SQLiteConnection connection)
        {
            var result = new Dictionary<int, string>();
            using (var command = new SQLiteCommand("SELECT Id, Name FROM '" + OperationNamesTable + "'", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result[Convert.ToInt32(reader.GetValue(0))] = reader.GetString(1);
            }
            return result;
        }

        private static int? GetOperationId(SQLiteConnection connection, DbTransaction transaction, string operation)
        {
            if (operation == null)
                return null;
            DbCommonHelper.ExecuteNonQuery(connection, transaction,
                "INSERT OR IGNORE INTO '" + OperationNamesTable + "' (Name) VALUES (@Name)",
                new SQLiteParameter("@Name", operation));
            return Convert.ToInt32(DbCommonHelper.ExecuteScalar(connection, transaction,
                "SELECT Id FROM '" + OperationNamesTable + "' WHERE Name = @Name",
                new SQLiteParameter("@Name", operation)));
        }

        #region Shared by both tables

        internal static void CreateEventTable(DbConnection connection, string table)
        {
            DbCommonHelper.ExecuteNonQuery(connection,
                "CREATE TABLE IF NOT EXISTS '" + table + "' (" +
                "Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "EventId TEXT NOT NULL, " +
                "ObjectGuid TEXT NOT NULL, " +
                "ObjectPath TEXT, " +
                "OperationId INTEGER, " +
                "OperationType INTEGER NOT NULL, " +
                "TimeWritten INTEGER NOT NULL, " +
                "Matched INTEGER NOT NULL DEFAULT 0, " +
                "Data TEXT NOT NULL)");
        }

        internal static void CreateEventIndexes(DbConnection connection, string table)
        {
            DbCommonHelper.ExecuteNonQuery(connection,
                "CREATE INDEX IF NOT EXISTS '" + table + "_OBJECT' ON '" + table + "' (ObjectGuid, OperationType, TimeWritten)");
            DbCommonHelper.ExecuteNonQuery(connection,
                "CREATE INDEX IF NOT EXISTS '" + table + "_PATH' ON '" + table + "' (ObjectPath, OperationType, TimeWritten)");
        }

        internal static int? InsertRow(SQLiteConnection connection, DbTransaction transaction, string table, MaapiAzureAdEvent adEvent, int? operationId)
        {
            var result = DbCommonHelper.ExecuteScalar(connection, transaction,
                "INSERT INTO '" + table + "' (EventId, ObjectGuid, ObjectPath, OperationId, OperationType, TimeWritten, Data) " +
                "VALUES (@EventId, @ObjectGuid, @ObjectPath, @OperationId, @OperationType, @TimeWritten, @Data); SELECT last_insert_rowid();",
                new SQLiteParameter("@EventId", adEvent.Id.ToString()),
                new SQLiteParameter("@ObjectGuid", GetObjectGuid(adEvent).ToString()),
                new SQLiteParameter("@ObjectPath", (object)adEvent.ObjectId ?? DBNull.Value),
                new SQLiteParameter("@OperationId", (object)operationId ?? DBNull.Value),
                new SQLiteParameter("@OperationType", (int)adEvent.OperationType),
                new SQLiteParameter("@TimeWritten", ToTicks(adEvent.TimeWritten)),
                new SQLiteParameter("@Data", Serialize(adEvent)));
            return result == null || result == DBNull.Value ? (int?)null : Convert.ToInt32(result);
        }

        internal static void SetMatched(SQLiteConnection connection, DbTransaction transaction, string table, int id)
        {
            DbCommonHelper.ExecuteNonQuery(connection, transaction,
                "UPDATE '" + table + "' SET Matched = 1 WHERE Id = @Id",
                new SQLiteParameter("@Id", id));
        }

        internal static List<ProcessingAdAuditEvent> Select(SQLiteConnection connection, string table, string condition, bool isAll, params SQLiteParameter[] parameters)
        {
            var result = new List<ProcessingAdAuditEvent>();
            using (var command = new SQLiteCommand(
                "SELECT Id, Data FROM '" + table + "' WHERE " + condition + (isAll ? string.Empty : " AND Matched = 0") + " ORDER BY TimeWritten, Id",
                connection))
            {
                command.Parameters.AddRange(parameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(new ProcessingAdAuditEvent { Id = Convert.ToInt32(reader.GetValue(0)), Event = Deserialize(reader.GetString(1)) });
                }
            }
            return result;
        }

        /// <summary>
        /// The target account's Guid; when it is empty, the event's ObjectId if that is a Guid.
        /// </summary>
        internal static Guid GetObjectGuid(MaapiAzureAdEvent adEvent)
        {
            var guid = adEvent.Target?.Guid ?? Guid.Empty;
            if (guid == Guid.Empty && Guid.TryParse(adEvent.ObjectId, out var parsed))
                guid = parsed;
            return guid;
        }

        /// <summary>Times are compared in UTC ticks.</summary>
        internal static long ToTicks(DateTime time)
        {
            return (time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time).Ticks;
        }

        internal static string Serialize(MaapiAzureAdEvent adEvent)
        {
            using (var writer = new StringWriter())
            {
                EventSerializer.Serialize(writer, adEvent);
                return writer.ToString();
            }
        }

        internal static MaapiAzureAdEvent Deserialize(string data)
        {
            using (var reader = new StringReader(data))
                return (MaapiAzureAdEvent)EventSerializer.Deserialize(reader);
        }

        #endregion
    }

    internal static class AdLinkedEventDatabaseHelper
    {
        private const string Table = "MAAPI_AD_LINKED_EVENTS";

        public static void CreateTables(DbConnection connection)
        {
            AdEventDatabaseHelper.CreateEventTable(connection, Table);
        }

        public static void CreateIndexes(DbConnection connection)
        {
            AdEventDatabaseHelper.CreateEventIndexes(connection, Table);
        }

        /// <summary>
        /// The operation name stays in the stored event; linked events don't use the names table.
        /// </summary>
        public static int? Insert(SQLiteConnection connection, DbTransaction transaction, MaapiAzureAdEvent adEvent)
        {
            return AdEventDatabaseHelper.InsertRow(connection, transaction, Table, adEvent, null);
        }

        public static void UdateMatched(SQLiteConnection connection, DbTransaction transaction, int id)
        {
            AdEventDatabaseHelper.SetMatched(connection, transaction, Table, id);
        }

        /// <summary>
        /// Events on the parent object (for example a group) in the window; with a linked object
        /// (for example the member added), only those with a property whose current or previous
        /// values name it, and that property is handed back as PropertyMatchedByValue.
        /// </summary>
        public static IEnumerable<ProcessingAdAuditEvent> GetEvents(SQLiteConnection connection, Guid parentObjectId, Guid objectId, MaapiAzureAdOperation operation, DateTime fromDate, DateTime toDate, bool isAll)
        {
            var events = AdEventDatabaseHelper.Select(connection, Table,
                "ObjectGuid = @ObjectGuid AND OperationType = @OperationType AND TimeWritten >= @From AND TimeWritten <= @To",
                isAll,
                new SQLiteParameter("@ObjectGuid", parentObjectId.ToString()),
                new SQLiteParameter("@OperationType", (int)operation),
                new SQLiteParameter("@From", AdEventDatabaseHelper.ToTicks(fromDate)),
                new SQLiteParameter("@To", AdEventDatabaseHelper.ToTicks(toDate)));
            if (objectId == Guid.Empty)
                return events;

            var linked = objectId.ToString();
            var result = new List<ProcessingAdAuditEvent>();
            foreach (var evt in events)
            {
                var property = evt.Event.Properties.FirstOrDefault(p =>
                    (p.CurrentValue ?? new List<string>()).Concat(p.PreviousValue ?? new List<string>())
                        .Any(value => value != null && value.IndexOf(linked, StringComparison.OrdinalIgnoreCase) >= 0));
                if (property == null)
                    continue;
                evt.PropertyMatchedByValue = property;
                result.Add(evt);
            }
            return result;
        }

        public static IEnumerable<ProcessingAdAuditEvent> GetEvents(SQLiteConnection connection, bool isAll)
        {
            return AdEventDatabaseHelper.Select(connection, Table, "1 = 1", isAll);
        }
    }
}
