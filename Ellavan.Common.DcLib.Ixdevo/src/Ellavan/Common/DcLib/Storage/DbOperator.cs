/*
 * Provides typed insert, lookup, update and delete operations over a SQLite connection for
 * taxonomies, source sets, feed consumers, classifications, document names and documents, mapping
 * each result row into a DTO. Most public methods follow one pattern: check for disposal or
 * cancellation, take a reader or writer lock from the shared AsyncRwLock, run a command from
 * conn.GetSqlCommand, and release the lock in a finally block. Row-reading loops walk every result
 * set and check for cancellation before each row. Two nested TempTable subclasses create and fill
 * a temporary table once and return its generated name. UpdateClassifications takes two table
 * names and runs a fixed sequence of statements over them in one transaction.
 */
using FeedConsumer = Ellavan.Common.DcLib.Dto.FeedConsumer;
using Ellavan.Common.DcLib.Dto;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.Common.DcLib.Utils;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Ellavan.Common.DcLib.Storage
{
    using Taxonomy = Ellavan.Common.DcLib.Dto.Taxonomy;

    public class DbOperator : CommonDbOperator
    {
        /// <summary>
        /// Logger used for progress lines in TestIntegrity and the page counts in NeedVacuum.
        /// </summary>
        protected readonly ILog trace;
        /// <summary>
        /// The connection and lock go to the base class, which the methods reach through conn and
        /// rwLock.
        /// </summary>
        public DbOperator(ISQLiteConnection conn, AsyncRwLock rwLock, ILog trace) : base(conn, rwLock)
        {
            this.trace = trace;
        }

        /// <summary>
        /// Runs a query for each of the seven names below with tailSize formatted into the query
        /// text, reads the rows it returns, and logs each name once its query has run. An exception
        /// from any query stops the loop, so the last logged name shows how far it got.
        /// </summary>
        public void TestIntegrity(int tailSize)
        {
            CheckDisposedOrCancelled();
            string[] tableNames = new string[] {
                LogStrings.Get(-1764771955),
                LogStrings.Get(-1764771861),
                LogStrings.Get(-1764771626),
                LogStrings.Get(-1764772794),
                LogStrings.Get(-1764772824),
                LogStrings.Get(-1764772638),
                LogStrings.Get(-1764771881),
            };

            // lockInfo starts as null and is acquired inside the try, so if acquiring the lock
            // throws, the finally block skips the release. Every method below uses this shape.
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                // One command is reused for every name; only its CommandText changes between
                // iterations.
                using (var cmd = conn.GetSqlCommand())
                {
                    foreach (var tableName in tableNames)
                    {
                        // Cancellation is checked per name so a long check can be stopped between
                        // queries.
                        CheckDisposedOrCancelled();
                        cmd.CommandText = string.Format(LogStrings.Get(-1764771900), tableName, tailSize);
                        // IterateReader gets the ExecuteReader method group rather than a reader,
                        // so the reader is only created when the loop starts and is disposed when
                        // it ends.
                        foreach (var r in IterateReader(cmd.ExecuteReader))
                            r.Read();
                        trace.Info(LogStrings.Get(-1764772082) + tableName);
                    }
                }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Inserts a taxonomy and returns a DTO that carries the new row id together with the given
        /// name and BitId.
        /// </summary>
        public Taxonomy AddTaxonomy(DcLib.Taxonomy tx)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(SettingKeys.FirstSettingKey);
                // Both values are bound by parameter name; the same name string is used again when
                // looking up document names by name.
                AddParameter(cmd, LogStrings.Get(-1764771643), tx.Name);
                AddParameter(cmd, LogStrings.Get(-1764771990), tx.BitId);
                cmd.ExecuteNonQuery();
                // LastInsertedRow is read while the writer lock is still held, so another insert
                // made under the same lock cannot replace it first.
                return new Taxonomy(conn.LastInsertedRow, tx.Name, tx.BitId);
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Maps a database null to a C# null and casts anything else to string; a non-string,
        /// non-null value makes the cast throw InvalidCastException.
        /// </summary>
        static string ToNullableString(object dbValue)
            => dbValue == DBNull.Value ? null : (string)dbValue;

        /// <summary>
        /// Returns every taxonomy row as (id, name, BitId); a null name column becomes a null Name.
        /// An empty table gives an empty list.
        /// </summary>
        public ICollection<Taxonomy> EnumerateTaxonomies()
        {
            CheckDisposedOrCancelled();
            var result = new List<Taxonomy>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                using (var reader = conn.GetSqlCommand(SettingKeys.SecondSettingKey).ExecuteReader())
                    while (true)
                    {
                        ThrowIfCancellationRequested();
                        // When the current result set runs out, NextResult moves to the next one;
                        // the loop only ends when no result set remains.
                        if (reader.Read())
                            result.Add(new Taxonomy(reader.GetInt64(0), ToNullableString(reader.GetValue(1)), reader.GetInt32(2)));
                        else if (!reader.NextResult())
                            break;
                    }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }

            return result;
        }

        /// <summary>
        /// Inserts a source set from its UrlStartPath and returns it with the new row id, read
        /// under the writer lock.
        /// </summary>
        public Dto.SourceSet AddSourceSet(Ixdevo.SourceSet src)
        {
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(ResourceStrings.FirstMessage);
                // The overload without a name adds a positional parameter, so the order of
                // AddParameter calls must match the placeholders in the command.
                AddParameter(cmd, src.UrlStartPath);
                cmd.ExecuteNonQuery();
                return new Dto.SourceSet(conn.LastInsertedRow, src.UrlStartPath);
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Returns all source sets as (id, UrlStartPath) pairs, reading column 1 with GetString.
        /// </summary>
        public ICollection<Dto.SourceSet> EnumerateSourceSets()
        {
            CheckDisposedOrCancelled();
            var list = new List<Dto.SourceSet>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                using (var reader = conn.GetSqlCommand(ResourceStrings.ThirdMessage).ExecuteReader())
                    while (true)
                    {
                        ThrowIfCancellationRequested();
                        if (reader.Read())
                            list.Add(new Dto.SourceSet(reader.GetInt64(0), reader.GetString(1)));
                        else if (!reader.NextResult())
                            break;
                    }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
            return list;
        }

        /// <summary>
        /// Deletes the source set with the given id and returns true only if at least one row
        /// changed; a missing id gives false.
        /// </summary>
        public bool RemoveSourceSet(long id)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(ResourceStrings.SecondMessage);
                // This parameter name is shared by the other commands that bind a source set id or
                // a row id in this class.
                cmd.Parameters.Add(new SQLiteParameter(LogStrings.Get(-1764772000), id));
                cmd.ExecuteNonQuery();
                // conn.Changes is read before the lock is released, so it reflects this delete and
                // not a later write made under the same lock.
                return conn.Changes > 0;
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Inserts a feed consumer from its SourceSetId and Data, bound positionally in that order;
        /// the new row id is not returned.
        /// </summary>
        public void AddFeedConsumer(FeedConsumer fc)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(ErrorLabels.FirstErrorLabel);
                AddParameter(cmd, fc.SourceSetId);
                AddParameter(cmd, fc.Data);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Deletes a feed consumer by id; returns false when no row matched.
        /// </summary>
        public bool RemoveFeedConsumer(long id)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(ErrorLabels.FourthErrorLabel);
                cmd.Parameters.Add(new SQLiteParameter(LogStrings.Get(-1764772000), id));
                cmd.ExecuteNonQuery();
                return conn.Changes > 0;
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Updates the Data of the consumer whose row matches fc.SourceSetId, both bound by name;
        /// returns false when nothing matched.
        /// </summary>
        public bool UpdateFeedConsumerData(FeedConsumer fc)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(ErrorLabels.FifthErrorLabel);
                AddParameter(cmd, LogStrings.Get(-1764772000), fc.SourceSetId);
                AddParameter(cmd, LogStrings.Get(-1764772018), fc.Data);
                cmd.ExecuteNonQuery();
                return conn.Changes > 0;
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Returns every feed consumer as (id, Data); a null Data column becomes null.
        /// </summary>
        public ICollection<FeedConsumer> EnumerateFeedConsumers()
        {
            CheckDisposedOrCancelled();
            var result = new List<FeedConsumer>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(ErrorLabels.ThirdErrorLabel);
                foreach (var reader in IterateReader(cmd.ExecuteReader))
                    result.Add(new FeedConsumer(reader.GetInt64(0), ToNullableString(reader.GetValue(1))));
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
            return result;
        }

        /// <summary>
        /// Inserts one (clId, taxonomy id) row per element of taxIds inside a single transaction,
        /// so either all rows are stored or none are. An empty collection commits an empty
        /// transaction.
        /// </summary>
        public void AddTaxonomySet(long clId, ICollection<long> taxIds)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                using (var tr = conn.BeginTransaction())
                {
                    // One command is prepared once and run once per id.
                    var cmd = conn.GetSqlCommand(ConfigKeys.FirstConfigKey);
                    foreach (var itm in taxIds)
                    {
                        // If cancellation throws here, the transaction is disposed without Commit,
                        // which rolls back the rows already inserted.
                        ThrowIfCancellationRequested();
                        AddParameter(cmd, clId);
                        AddParameter(cmd, itm);
                        cmd.ExecuteNonQuery();
                        // Parameters are positional and AddParameter appends, so they must be
                        // cleared each pass; otherwise the second run would carry four values.
                        cmd.Parameters.Clear();
                    }

                    tr.Commit();
                }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Inserts a classification row for docId stamped with dt and returns its new row id.
        /// </summary>
        public long AddClassifications(long docId, DateTime dt)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(LabelCatalog.TitleLabel);
                AddParameter(cmd, docId);
                // dt is converted to UTC before ToUnixTime, so the stored value does not depend on
                // the machine's time zone; a DateTime of Unspecified kind is treated as local by
                // ToUniversalTime.
                AddParameter(cmd, ToUnixTime(dt.ToUniversalTime()));
                cmd.ExecuteNonQuery();
                return conn.LastInsertedRow;
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Returns the classifications stored for docId, each as two ids and a time rebuilt with
        /// FromUnixTime from an Int32 column.
        /// </summary>
        public ICollection<Classification> GetClassifications(long docId)
        {
            CheckDisposedOrCancelled();
            var result = new List<Classification>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(LabelCatalog.SubtitleLabel);
                // docId is bound by name, unlike the positional binding used when the row is
                // inserted.
                AddParameter(cmd, LogStrings.Get(-1764772029), docId);
                cmd.ExecuteNonQuery();
                using ( var reader = cmd.ExecuteReader() )
                    while ( true )
                    {
                        ThrowIfCancellationRequested();
                        if ( reader.Read() )
                        {
                            var cl = new Classification(reader.GetInt64(0), reader.GetInt64(1), FromUnixTime(reader.GetInt32(2)));
                            result.Add(cl);
                        }
                        else if ( !reader.NextResult() )
                            break;
                    }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
            return result;
        }

        /// <summary>
        /// Returns the taxonomies linked to the given classification id, bound by name, each as
        /// (id, name, BitId).
        /// </summary>
        public ICollection<Taxonomy> GetTaxonomies(long clId)
        {
            CheckDisposedOrCancelled();
            var result = new List<Taxonomy>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(ConfigKeys.SecondConfigKey);
                AddParameter(cmd, LogStrings.Get(-1764772174), clId);
                cmd.ExecuteNonQuery();
                using ( var reader = cmd.ExecuteReader() )
                    while ( true )
                    {
                        ThrowIfCancellationRequested();
                        if ( reader.Read() )
                        {
                            // Column 1 is read with GetString here.
                            var tx = new Taxonomy(reader.GetInt64(0), reader.GetString(1), reader.GetInt32(2));
                            result.Add(tx);
                        }
                        else if ( !reader.NextResult() )
                            break;
                    }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
            return result;
        }

        /// <summary>
        /// Inserts a document name and returns its new row id.
        /// </summary>
        public long AddDocumentName(string name)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(DocumentNameQueries.AddName);
                // A null is bound to the first positional placeholder and the name to the second.
                AddParameter(cmd, null);
                AddParameter(cmd, name);
                cmd.ExecuteNonQuery();
                return conn.LastInsertedRow;
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Returns the ids of every name row that matches name, bound by name; several rows can
        /// match, and no match gives an empty list.
        /// </summary>
        public ICollection<long> FindNameIdByName(string name)
        {
            CheckDisposedOrCancelled();
            var result = new List<long>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(DocumentNameQueries.FindIdByName);
                AddParameter(cmd, LogStrings.Get(-1764771643), name);
                using (var reader = cmd.ExecuteReader())
                    while (true)
                    {
                        ThrowIfCancellationRequested();
                        if (reader.Read())
                            result.Add(reader.GetInt64(0));
                        else if (!reader.NextResult())
                            break;
                    }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
            return result;
        }

        /// <summary>
        /// Returns the name stored under nameId. ExecuteScalar gives null when no row matches, and
        /// the cast passes that null through; a database null value in the column makes the cast
        /// throw.
        /// </summary>
        public string FindNameByNameId(long nameId)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(DocumentNameQueries.FindNameById);
                AddParameter(cmd, LogStrings.Get(-1764772197), nameId);
                return (string)cmd.ExecuteScalar();
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Maps a database null to null and parses any other value as a Guid string; a malformed
        /// string makes the Guid constructor throw FormatException.
        /// </summary>
        static Guid? ToNullableGuid(object dbValue)
            => dbValue == DBNull.Value ? (Guid?)null : new Guid((string)dbValue);

        /// <summary>
        /// Lazily runs readerFactory and yields the reader once per row across every result set,
        /// checking for cancellation before each row. Because the reader sits in a using inside an
        /// iterator, it is disposed when the caller's foreach ends, including an early break or an
        /// exception.
        /// </summary>
        IEnumerable<SQLiteDataReader> IterateReader(Func<SQLiteDataReader> readerFactory)
        {
            using (var reader = readerFactory())
                while (true)
                {
                    ThrowIfCancellationRequested();
                    if (reader.Read())
                        yield return reader;
                    else if (!reader.NextResult())
                        break;
                }
        }

        /// <summary>
        /// Returns the ids in column 0 of every row for the given source set id.
        /// </summary>
        public ICollection<long> EnumerateDocumentIdBySourceSetId(long sourceSetId)
        {
            CheckDisposedOrCancelled();
            var result = new List<long>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(FieldLabels.FourthLabel);
                AddParameter(cmd, LogStrings.Get(-1764772000), sourceSetId);
                foreach (var reader in IterateReader(cmd.ExecuteReader))
                    result.Add(reader.GetInt64(0));
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }

            return result;
        }

        /// <summary>
        /// Returns every document whose unique id matches, each built from three Int64 columns and
        /// a fourth string column that may be null.
        /// </summary>
        public ICollection<Document> FindDocumentByUniqueId(string uniqueId)
        {
            CheckDisposedOrCancelled();
            var result = new List<Document>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(FieldLabels.SecondLabel);
                AddParameter(cmd, LogStrings.Get(-1764772210), uniqueId);
                using (var reader = cmd.ExecuteReader())
                    while (true)
                    {
                        ThrowIfCancellationRequested();
                        if (reader.Read())
                            result.Add(new Document(reader.GetInt64(0), reader.GetInt64(1), reader.GetInt64(2), ToNullableString(reader.GetValue(3))));
                        else if (!reader.NextResult())
                            break;
                    }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
            return result;
        }

        /// <summary>
        /// Same row mapping as FindDocumentByUniqueId, filtered by name id instead.
        /// </summary>
        public ICollection<Document> FindDocumentByNameId(long nameId)
        {
            CheckDisposedOrCancelled();
            var result = new List<Document>();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var cmd = conn.GetSqlCommand(FieldLabels.ThirdLabel);
                AddParameter(cmd, LogStrings.Get(-1764772197), nameId);
                using (var reader = cmd.ExecuteReader())
                    while (true)
                    {
                        ThrowIfCancellationRequested();
                        if (reader.Read())
                            result.Add(new Document(reader.GetInt64(0), reader.GetInt64(1), reader.GetInt64(2), ToNullableString(reader.GetValue(3))));
                        else if (!reader.NextResult())
                            break;
                    }
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
            return result;
        }

        /// <summary>
        /// Inserts a document with its source set id, name id and unique id, all bound by name, and
        /// returns the new row id.
        /// </summary>
        public long AddDocument(long sourceSetId, long nameId, string uniqueId)
        {
            CheckDisposedOrCancelled();

            var d = uniqueId;
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireWriterLock();
                var cmd = conn.GetSqlCommand(FieldLabels.FirstLabel);
                AddParameter(cmd, LogStrings.Get(-1764772000), sourceSetId);
                AddParameter(cmd, LogStrings.Get(-1764772197), nameId);
                AddParameter(cmd, LogStrings.Get(-1764772210), d);

                cmd.ExecuteNonQuery();
                return conn.LastInsertedRow;
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Runs a fixed series of statements in one transaction, built from the two table names,
        /// srcSetId and the current UTC time in Unix form. It returns the change count of the
        /// ComposeS statement, not of the last one. If any statement throws, the transaction is
        /// disposed without Commit and all earlier statements are rolled back. The method is
        /// virtual, so a subclass can replace the sequence.
        /// </summary>
        public virtual int UpdateClassifications(string tblName1, string tblName2, long srcSetId)
        {
            int result;
            using (var tr = conn.BeginTransaction())
            using (var cmd = conn.GetSqlCommand())
            {
                // You can't use parameters for table names in SQLite
                cmd.CommandText = MessageComposer.ComposeB(tblName1);                                                                                 cmd.ExecuteNonQuery();
                // Each step reuses the same command with new text; the order is fixed, and later
                // statements may depend on what earlier ones created or changed.
                cmd.CommandText = TextWrapper.BuildMessage(tblName2);                                                                                 cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeD(tblName1, MessageComposer.ComposeF(tblName1));                                             cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeG(tblName1, MessageComposer.ComposeH(tblName1));                                             cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeI(tblName1);                                                                                 cmd.ExecuteNonQuery();
                // The ComposeG statement runs a second time here, after the ComposeI statement,
                // and ComposeD runs again after the srcSetId step.
                cmd.CommandText = MessageComposer.ComposeG(tblName1, MessageComposer.ComposeH(tblName1));                                             cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeJ(tblName1, srcSetId);                                                                       cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeD(tblName1, MessageComposer.ComposeF(tblName1));                                             cmd.ExecuteNonQuery();
                // The timestamp is computed from DateTime.UtcNow when this line runs, so every row
                // touched by this statement gets the same value.
                cmd.CommandText = MessageComposer.ComposeK(tblName1, MessageComposer.ComposeL(tblName1, ToUnixTime(DateTime.UtcNow)));                cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeM(tblName1, MessageComposer.ComposeN(tblName1, tblName2));                                   cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeM(tblName1, MessageComposer.ComposeO(tblName1, tblName2));                                   cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeR(tblName1);                                                                                 cmd.ExecuteNonQuery();
                cmd.CommandText = MessageComposer.ComposeS(tblName1);                                                                                 cmd.ExecuteNonQuery();
                // conn.Changes is captured right after the ComposeS statement, because running the
                // ComposeT statement next would overwrite it.
                var iter = conn.Changes;
                cmd.CommandText = MessageComposer.ComposeT(tblName1, tblName2); cmd.ExecuteNonQuery();
                result = iter;

                tr.Commit();
            }
            return result;
        }

        /// <summary>
        /// Reads a total page count and a free page count and returns true when the free share is
        /// at least minFreeFraction. For example 250 free of 1000 pages gives 0.25, so a threshold
        /// of 0.2 returns true and 0.3 returns false.
        /// </summary>
        public bool NeedVacuum(double minFreeFraction)
        {
            CheckDisposedOrCancelled();
            ILockInfo lockInfo = null;
            try
            {
                lockInfo = AcquireReaderLock();
                var memPagesCount = (long)conn.GetSqlCommand(LogStrings.Get(-1764772097)).ExecuteScalar();
                var freeMemPageCount = (long)conn.GetSqlCommand(LogStrings.Get(-1764772121)).ExecuteScalar();
                trace.Debug(string.Format(LogStrings.Get(-1764772149), freeMemPageCount, memPagesCount));
                // The cast to double makes this a floating division; with both counts at zero it
                // gives NaN and the comparison returns false.
                return (double)freeMemPageCount / memPagesCount >= minFreeFraction;
            }
            finally
            {
                if (lockInfo != null)
                    rwLock.ReleaseLock(lockInfo);
            }
        }

        /// <summary>
        /// Temporary table filled from (long, long, string, string) tuples; Insert creates and
        /// fills it on the first call only and returns its generated name.
        /// </summary>
        public class ClassificationsUpdateTempTable : TempTable
        {
            /// <summary>
            /// Rows to insert, enumerated once during the first Insert call.
            /// </summary>
            private readonly IEnumerable<Tuple<long, long, string, string>> docs;

            public ClassificationsUpdateTempTable(DbOperator op, IEnumerable<Tuple<long, long, string, string>> docs)
                : base(op)
            {
                this.docs = docs;
            }

            public override string Insert()
            {
                // Later calls return the existing name without inserting the rows again.
                if (tempTableCreated)
                    return TableName;

                TableName = GenerateTempTableName();
                using (var cmd = Conn.GetSqlCommand())
                {
                    cmd.CommandText = MessageComposer.ComposeA(TableName); cmd.ExecuteNonQuery();
                    // The flag is set right after the create statement, so the table is recorded
                    // as created even if a row insert below then throws.
                    tempTableCreated = true;
                    cmd.CommandText = MessageComposer.ComposeC(TableName);
                    foreach (var doc in docs)
                    {
                        // Values are bound positionally in the order Item1, Item3, Item4, Item2,
                        // which must match the placeholders of the insert text; parameters are
                        // cleared first so each row binds exactly four.
                        cmd.Parameters.Clear(); AddParameter(cmd, doc.Item1); AddParameter(cmd, doc.Item3); AddParameter(cmd, doc.Item4); AddParameter(cmd, doc.Item2); cmd.ExecuteNonQuery();
                    }
                }
                return TableName;
            }
        }

        /// <summary>
        /// Temporary table filled from (long, long) pairs, created and filled on the first Insert
        /// call only.
        /// </summary>
        public class TaxonomySetTempTable : TempTable
        {
            private readonly IEnumerable<Tuple<long, long>> txSet;

            public TaxonomySetTempTable(DbOperator op, IEnumerable<Tuple<long, long>> txSet)
                : base(op)
            {
                this.txSet = txSet;
            }

            public override string Insert()
            {
                if (tempTableCreated)
                    return TableName;

                TableName = GenerateTempTableName();
                using (var cmd = Conn.GetSqlCommand())
                {
                    cmd.CommandText = TextWrapper.WrapPrefixed(TableName); cmd.ExecuteNonQuery();
                    tempTableCreated = true;
                    cmd.CommandText = TextWrapper.WrapQuoted(TableName);
                    foreach (var t in txSet)
                    {
                        // Each pair binds Item1 then Item2 positionally after the previous row's
                        // parameters are cleared.
                        cmd.Parameters.Clear(); AddParameter(cmd, t.Item1); AddParameter(cmd, t.Item2); cmd.ExecuteNonQuery();
                    }
                }
                return TableName;
            }
        }
    }
}
