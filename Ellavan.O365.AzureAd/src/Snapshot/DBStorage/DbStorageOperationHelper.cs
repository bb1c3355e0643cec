/*
 * Runs the SQLite statements behind a key/value snapshot store: objects are rows in [Objects],
 * attribute names get integer ids in [AttrDef], each (attribute id, value, object id) triple sits
 * in [ObjectAttrStringValue], and [ObjectAttrLookup] links an object to its attributes.
 * CreateTables must run before CreateIndexes. Writers call InsertProperty for a new name's id and
 * UpdateObjectPropertyValue to store values, inside the caller's transaction; readers use
 * SelectProperties to map names to ids and the other selects to find objects and read their
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Utils.SQLite;

namespace Ellavan.O365.AzureAd.Snapshot.DBStorage
{
    internal class DbStorageOperationHelper
    {
        /// <summary>
        /// The partial index covers only rows with a [LookupProp], the same filter SelectObjects
        /// uses; the other indexes serve the joins and the per-attribute lookup in
        /// SelectTeamsObjects.
        /// </summary>
        public static void CreateIndexes(DbConnection connection)
        {
            DbCommonHelper.ExecuteNonQuery(connection, "CREATE INDEX [IX_Objects_LookupProps] ON [Objects]([LookupProp]) WHERE [LookupProp] IS NOT NULL;");
            DbCommonHelper.ExecuteNonQuery(connection, "CREATE INDEX [IX_ObjectAttrLookup_ObjectId] ON [ObjectAttrLookup]([ObjectId]);");
            DbCommonHelper.ExecuteNonQuery(connection, "CREATE INDEX [IX_ObjectAttrStringValue_AttrDefId_Value_ObjectId] ON [ObjectAttrStringValue]([AttrDefId],[Value],[ObjectId]);");
            DbCommonHelper.ExecuteNonQuery(connection, "CREATE INDEX [IX_ObjectAttrStringValue_ObjectId] ON [ObjectAttrStringValue]([ObjectId]);");
        }

        public static void CreateTables(DbConnection connection)
        {
            // The primary key covers the value as well as attribute and object, so one object can
            // hold several values for one attribute.
            DbCommonHelper.ExecuteNonQuery(connection, @"CREATE TABLE [ObjectAttrStringValue] (
  [AttrDefId] INTEGER NOT NULL,
  [Value] TEXT(4096) NOT NULL,
  [ObjectId] GUID NOT NULL, 
  CONSTRAINT [PK_ObjectAttrStringValue] PRIMARY KEY ([AttrDefId], [Value], [ObjectId]));");								
            DbCommonHelper.ExecuteNonQuery(connection, @"CREATE TABLE [ObjectAttrLookup] (
  [ObjectId] GUID NOT NULL, 
  [AttrDefId] INTEGER NOT NULL,
  CONSTRAINT [PK_ObjectAttrLookup] PRIMARY KEY ([ObjectId], [AttrDefId]));");		
            // The objects and attribute names that CreateIndexes, the selects and InsertProperty use;
            // [Id] is the row id, which InsertProperty reads back.
            DbCommonHelper.ExecuteNonQuery(connection, @"CREATE TABLE [Objects] (
  [ObjectId] GUID NOT NULL,
  [LookupProp] TEXT);");
            DbCommonHelper.ExecuteNonQuery(connection, @"CREATE TABLE [AttrDef] (
  [Id] INTEGER PRIMARY KEY,
  [Name] TEXT NOT NULL);");
        }

        public static IDictionary<string, string> SelectObjectProperties(DbConnection connection, Guid objectId)
        {
            var result = new Dictionary<string, string>();

            using (var command = connection.CreateCommand())
            {
                // The id is written into the SQL as its default hyphenated text, the same form
                // UpdateObjectPropertyValue stores; a value is returned only when the object also
                // has a matching [ObjectAttrLookup] row for that attribute.
                command.CommandText = string.Format(@"SELECT ad.[Name], sv.[Value] FROM [ObjectAttrStringValue] sv, [ObjectAttrLookup] al, [Objects] o, [AttrDef] ad 
WHERE o.[ObjectId] = '{0}' 
AND o.[ObjectId] = al.[ObjectId] 
AND sv.[ObjectId] = o.[ObjectId] 
and ad.[Id] = al.[AttrDefId] 
AND sv.[AttrDefId] = ad.[Id]", objectId);
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var key = dr.GetValue(0).ToString();
                        var value = dr.GetValue(1);
                        // When an attribute has several values, the row read last overwrites the
                        // earlier ones in the result.
                        result[key] = value.ToString();
                    }
                }
            }

            return result;
        }

        public static List<Guid> SelectObjects(DbConnection connection)
        {
            var result = new List<Guid>();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT DISTINCT [ObjectId] FROM [Objects] o WHERE [LookupProp] IS NOT NULL;";
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Ids that do not parse as a GUID are skipped rather than reported.
                        if (GuidServices.TryParse(dr.GetValue(0).ToString(), out Guid guid))
                        {
                            result.Add(guid);
                        }
                    }
                }
            }

            return result;
        }

        private static bool TryGetTeamsPropertyId(DbConnection connection, string propertyName, out int id)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT [Id] FROM [AttrDef] WHERE [Name] = @PN;";
                var property = command.CreateParameter();
                property.ParameterName = "@PN";
                property.Value = propertyName;
                command.Parameters.Add(property);
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Returns on the first row read; if the name was inserted more than once,
                        // which id comes first is up to SQLite. A non-numeric id gives false with
                        // id 0, and no row gives false with id -1.
                        return int.TryParse(dr.GetValue(0).ToString(), out id);
                    }
                }
            }

            id = -1;
            return false;
        }

        public static List<Guid> SelectTeamsObjects(DbConnection connection)
        {
            var result = new List<Guid>();

            // If the marker attribute was never defined, no object can carry it, so the empty list
            // is returned without querying values.
            if (!TryGetTeamsPropertyId(connection, TeamsConsts.TeamsSnapshotMarkerName, out int id))
            {
                return result;
            }

            using (var command = connection.CreateCommand())
            {
                // Any object holding at least one value under the marker attribute is returned
                // once, whatever the value.
                command.CommandText = string.Format("SELECT DISTINCT [ObjectId] FROM [ObjectAttrStringValue] WHERE [AttrDefId] = {0};", id);
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (GuidServices.TryParse(dr.GetValue(0).ToString(), out Guid guid))
                        {
                            result.Add(guid);
                        }
                    }
                }
            }

            return result;
        }

        public static Dictionary<string, int> SelectProperties(DbConnection connection)
        {
            var result = new Dictionary<string, int>();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT [Id],[Name] FROM [AttrDef];";
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (int.TryParse(dr.GetValue(0).ToString(), out int property))
                        {
                            var key = dr.GetValue(1).ToString();
                            // Names are not unique in [AttrDef], since InsertProperty always adds
                            // a row; for a repeated name the later row read wins, so rows
                            // (3,'Mail') then (7,'Mail') give 'Mail' mapped to 7.
                            if (!result.ContainsKey(key))
                            {
                                result.Add(key, property);
                            }
                            else
                            {
                                result[key] = property;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public static int InsertProperty(DbConnection connection, DbTransaction transaction, string propertyName)
        {
            var id = 0;
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Both statements run as one command: the insert always adds a new row, even for a
                // name already present, and last_insert_rowid() returns the id it was given.
                command.CommandText = "INSERT INTO [AttrDef] ([Name]) VALUES (@PN); SELECT last_insert_rowid();";
                // A null name is stored as an empty string because [Name] is NOT NULL.
                AddParameter(command, "@PN", propertyName ?? string.Empty);
                // If the scalar does not parse as an int, the method returns 0.
                int.TryParse(command.ExecuteScalar().ToString(), out id);
            }
            return id;
        }

        public static void UpdateObjectPropertyValue(DbConnection connection, DbTransaction transaction, int propId, Guid objectId, string value)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Since the key is the whole triple, writing a new value for an attribute adds a
                // row next to any older value instead of overwriting it; only the exact same
                // triple is replaced.
                command.CommandText = "INSERT OR REPLACE INTO [ObjectAttrStringValue] ([AttrDefId], [Value], [ObjectId]) VALUES (@AttrDefId, @Value, @ObjectId);";
                AddParameter(command, "@AttrDefId", propId);
                AddParameter(command, "@Value", value);
                // The id goes in as text in the same form the reading queries compare it against.
                AddParameter(command, "@ObjectId", objectId.ToString());
                command.ExecuteNonQuery();
            }
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        public static void DeleteObject(DbConnection connection, DbTransaction transaction, Guid objectId)
        {
            // Only the [Objects] rows are removed; value and lookup rows for the id stay in their
            // tables.
            DbCommonHelper.ExecuteNonQuery(connection, transaction, "DELETE FROM [Objects] WHERE [ObjectId] = '{0}';".Fmt(objectId));
        }

        public static void DeleteObjectsBefore(DbConnection connection, DateTime date)
        {
            var dateStr = date.ToString(UniversalSql.DateTimeFmt);
            // This must run before the next statement, since its subquery reaches the attribute
            // definitions through the [Objects] rows older than the date; both compare via SQLite
            // DATETIME() on text written with UniversalSql.DateTimeFmt.
            DbCommonHelper.ExecuteNonQuery(connection, "DELETE FROM [AttrDef] WHERE [Id] IN (SELECT ad.[Id] FROM [ObjectAttrLookup] al, [ObjectAttrStringValue] av, [Objects] o, [AttrDef] ad WHERE al.ObjectId = av.ObjectId AND av.ObjectId = o.ObjectId and ad.Id = av.AttrDefId AND DATETIME(o.[Timestamp]) < DATETIME('{0}'))".Fmt(dateStr));
            DbCommonHelper.ExecuteNonQuery(connection, "DELETE FROM [Objects] WHERE DATETIME([Timestamp]) < DATETIME('{0}')".Fmt(dateStr));
        }
    }
}
