/*
 * Deletes stored records in batches and logs each stage's deleted count. Each public cleanup
 * builds a BatchCleaner subclass. Its Execute gets a temp table from CreateTable, then makes Count
 * / size + 1 passes of DeleteOnecmd. Each pass runs under the writer lock taken from the inherited
 * rwLock and is followed by a FormatRecord statement on that temp table. CleanupAll runs
 * classifications, then documents, then document names. CleanupSourceSets puts the caller's id
 * list into one temp table, which feeds both its first step and its last step.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.Common.DcLib.Utils;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.DcLib.Storage
{
    public partial class CleanupOperator : CommonDbOperator
    {
        /// <summary>
        /// Receives a start line and a per-stage count for every stage that runs.
        /// </summary>
        private readonly ILog trace;

        public CleanupOperator(ISQLiteConnection conn, AsyncRwLock rwLock, ILog trace) : base(conn, rwLock)
        {
            this.trace = trace;
        }

        /// <summary>
        /// Same as the three-argument overload with force false, so the run can stop after the
        /// classification step.
        /// </summary>
        public void CleanupAll(DateTime tsLimit, int limit)
        {
            CleanupAll(tsLimit, limit, false);
        }

        /// <summary>
        /// Each logged count is the value returned by that stage's cleaner Execute, which is the
        /// sum over all of its batches.
        /// </summary>
        public void CleanupAll(DateTime tsLimit, int limit, bool force)
        {
            trace.Info(Strings.CleanupStart);
            var deletedCount = CleanupClassifications(tsLimit, limit);
            trace.Info(string.Format(Strings.CleanupCount, Strings.Classifications, deletedCount));
            // With deletedCount 0 and force false the method returns here, leaving documents and
            // document names untouched for this run; with force true both still run.
            if(deletedCount == 0 && !force) return;

            trace.Info(Strings.CleanupDocuments);
            deletedCount = CleanupDocuments(limit);
            trace.Info(string.Format(Strings.CleanupCount, Strings.Documents, deletedCount));

            trace.Info(Strings.CleanupDocumentNames);
            deletedCount = CleanupDocumentNames(limit);
            trace.Info(string.Format(Strings.CleanupNamesCount, Strings.DocumentNames, deletedCount));
        }

        /// <summary>
        /// The exclude list lives in one temp table; SourceSetCleaner gets only its name, while
        /// SourceSetIdCleaner gets the same TempTable object.
        /// </summary>
        public void CleanupSourceSets(IEnumerable<long> srcSetIdExcludeList, int limit)
        {
            // The using keeps the exclude-list table alive until every step below has finished,
            // including the last one that reads it.
            using (var tempTable = MakeTempTable(() => new SourceSetIdTempTable(this, srcSetIdExcludeList)))
            {
                // Only the table name is captured here; SourceSetCleaner builds its own
                // PathTempTable from that name when Execute runs.
                var cleanupSrcPathCmd = new SourceSetCleaner(this, limit, tempTable.TableName);
                trace.Info(Strings.CleanupStart);

                // Logged under the Classifications label, the same label used for the first step
                // of CleanupAll.
                var deletedCount = cleanupSrcPathCmd.Execute();
                trace.Info(string.Format(Strings.CleanupCount, Strings.Classifications, deletedCount));

                trace.Info(Strings.CleanupDocuments);
                deletedCount = CleanupDocuments(limit);
                trace.Info(string.Format(Strings.CleanupCount, Strings.Documents, deletedCount));

                trace.Info(Strings.CleanupDocumentNames);
                deletedCount = CleanupDocumentNames(limit);
                trace.Info(string.Format(Strings.CleanupCount, Strings.DocumentNames, deletedCount));

                // Runs last because SourceSetIdCleaner.CreateTable hands back this shared table
                // and Execute wraps it in a using.
                var cleanupSourceSetsCmd = new SourceSetIdCleaner(this, limit, tempTable);
                trace.Info(Strings.CleanupSourceSets);
                deletedCount = cleanupSourceSetsCmd.Execute();
                trace.Info(string.Format(Strings.CleanupCount, Strings.SourceSets, deletedCount));
            }
        }

        /// <summary>
        /// Each of these three builds a fresh cleaner per call, so no temp table or batch state
        /// carries over from one call to the next.
        /// </summary>
        public int CleanupClassifications(DateTime tsLimit, int limit)
        {
            return new ClassificationCleaner(this, limit, tsLimit).Execute();
        }

        public int CleanupDocuments(int limit)
        {
            return new DocumentCleaner(this, limit).Execute();
        }

        public int CleanupDocumentNames(int limit)
        {
            return new DocumentNameCleaner(this, limit).Execute();
        }

        /// <summary>
        /// Holds caller-supplied ids; Insert runs one statement per id, so Count ends equal to the
        /// number of ids enumerated.
        /// </summary>
        private sealed class SourceSetIdTempTable : TempTable
        {
            private readonly IEnumerable<long> items;

            public SourceSetIdTempTable(CleanupOperator o, IEnumerable<long> items) : base(o)
            {
                this.items = items;
            }

            /// <summary>
            /// A repeat call returns the cached name without running any statement or enumerating
            /// items again.
            /// </summary>
            public override String Insert()
            {
                if (tempTableCreated)
                {
                    return TableName;
                }

                TableName = GenerateTempTableName();

                using (var cmd = Conn.GetSqlCommand())
                {
                    cmd.CommandText = MessageFormatter.WrapLabelA(TableName);
                    cmd.ExecuteNonQuery();
                    // Set as soon as the first statement succeeds and before any id is bound, so a
                    // later call returns early even if the loop below threw part way.
                    tempTableCreated = true;
                    cmd.CommandText = MessageFormatter.WrapLabelB(TableName);
                    // One parameter object is added once and only its Value changes per id, so
                    // every execution reuses the same command text and binding.
                    var param = new SQLiteParameter();
                    cmd.Parameters.Add(param);
                    foreach (var item in items)
                    {
                        // Binds each id as a full 64-bit value.
                        var i = item;
                        param.Value = i;
                        cmd.ExecuteNonQuery();
                        Count++;
                    }
                }

                return TableName;
            }
        }

        /// <summary>
        /// Base for temp tables filled by a single statement built from the table name and
        /// textValue.
        /// </summary>
        private abstract class TextTempTable : TempTable
        {
            protected readonly string textValue;

            public TextTempTable(CleanupOperator o, string textValue) : base(o)
            {
                this.textValue = textValue;
            }

            public override String Insert()
            {
                if (tempTableCreated)
                {
                    return TableName;
                }

                TableName = GenerateTempTableName();
                using (var cmd = Conn.GetSqlCommand())
                {
                    cmd.CommandText = MessageFormatter.WrapLabelA(TableName);
                    cmd.ExecuteNonQuery();
                    tempTableCreated = true;
                    cmd.CommandText = MessageFormatter.JoinTwoParts(TableName, textValue);
                    // Count takes the rows-affected result of that one statement instead of
                    // counting rows one by one.
                    Count = cmd.ExecuteNonQuery();
                }

                return TableName;
            }
        }

        /// <summary>
        /// Fills its table with one statement that refers to another table, sourceTableName, so
        /// that table must already exist when Insert runs.
        /// </summary>
        private sealed class PathTempTable : TempTable
        {
            private readonly string sourceTableName;

            public PathTempTable(CleanupOperator o, string sourceTableName) : base(o)
            {
                this.sourceTableName = sourceTableName;
            }

            public override String Insert()
            {
                if (tempTableCreated)
                {
                    return TableName;
                }

                TableName = GenerateTempTableName();
                using (var cmd = Conn.GetSqlCommand())
                {
                    cmd.CommandText = MessageFormatter.WrapLabelA(TableName);
                    cmd.ExecuteNonQuery();
                    tempTableCreated = true;
                    // WrapLabelC is applied to the source table name first, and that text becomes
                    // the second part of the combined statement.
                    cmd.CommandText = MessageFormatter.JoinTwoParts(TableName, MessageFormatter.WrapLabelC(sourceTableName));
                    Count = cmd.ExecuteNonQuery();
                }

                return TableName;
            }
        }

        /// <summary>
        /// Fills its table with a single statement parameterised by a time limit;
        /// ClassificationCleaner is its only user here.
        /// </summary>
        private sealed class TimestampTempTable : TempTable
        {
            private readonly DateTime timestamp;

            public TimestampTempTable(CleanupOperator o, DateTime timestamp) : base(o)
            {
                this.timestamp = timestamp;
            }

            public override String Insert()
            {
                if (tempTableCreated)
                {
                    return TableName;
                }

                TableName = GenerateTempTableName();
                using (var cmd = Conn.GetSqlCommand())
                {
                    cmd.CommandText = MessageFormatter.WrapLabelA(TableName);
                    cmd.ExecuteNonQuery();
                    tempTableCreated = true;
                    cmd.CommandText = MessageFormatter.JoinTwoParts(TableName, LabelCatalog.FooterLabel);
                    // The timestamp is bound as Unix time under the TsLimitParam name rather than
                    // as a DateTime value.
                    AddParameter(cmd, Strings.TsLimitParam, ToUnixTime(timestamp));
                    Count = cmd.ExecuteNonQuery();
                }

                return TableName;
            }
        }

        /// <summary>
        /// Its deleted count comes only from the FormatStatusX statement; the first statement's row
        /// count only decides whether the extra statement runs.
        /// </summary>
        private sealed class ClassificationCleaner : BatchCleaner<TimestampTempTable>
        {
            private DateTime tsLimit;

            public ClassificationCleaner(CleanupOperator o, int limit, DateTime tsLimit) : base(o, limit)
            {
                SetTimeLimit(tsLimit);
            }

            public DateTime GetTimeLimit()
            {
                return tsLimit;
            }

            private void SetTimeLimit(DateTime value)
            {
                tsLimit = value;
            }

            protected override TimestampTempTable CreateTable()
            {
                owner.CheckDisposedOrCancelled();
                // The time limit is read when Execute builds the table, not when the cleaner is
                // constructed.
                return MakeTempTable(() => new TimestampTempTable(owner, GetTimeLimit()));
            }

            protected override int DeleteOnecmd(SQLiteCommand cmd, string tableName)
            {
                // Parameters are cleared before each statement because one command object is
                // reused for every statement in a batch.
                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusY(tableName, GetBatchSize());
                // The statement stored in SettingKeys.FourthSettingKey runs only when
                // FormatStatusY affected at least one row; with zero rows it is skipped.
                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = SettingKeys.FourthSettingKey;
                    cmd.ExecuteNonQuery();
                }
                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusX(tableName, GetBatchSize());
                
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Single-statement cleaner: each batch runs FormatStatusZ with the batch size and returns
        /// its affected row count.
        /// </summary>
        private sealed class DocumentCleaner : BatchCleaner<DocumentTempTable>
        {
            public DocumentCleaner(CleanupOperator o, int limit) : base(o, limit)
            {
            }

            protected override DocumentTempTable CreateTable()
            {
                owner.CheckDisposedOrCancelled();
                return MakeTempTable(() => new DocumentTempTable(owner));
            }

            protected override int DeleteOnecmd(SQLiteCommand cmd, string tableName)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusZ(tableName, GetBatchSize());
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Single-statement cleaner: each batch runs FormatStatusA with the batch size and returns
        /// its affected row count.
        /// </summary>
        private sealed class DocumentNameCleaner : BatchCleaner<DocumentNameTempTable>
        {
            public DocumentNameCleaner(CleanupOperator o, int limit) : base(o, limit)
            {
            }

            protected override DocumentNameTempTable CreateTable()
            {
                owner.CheckDisposedOrCancelled();   
                return MakeTempTable(() => new DocumentNameTempTable(owner));
            }

            protected override int DeleteOnecmd(SQLiteCommand cmd, string tableName)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusA(tableName, GetBatchSize());
                return cmd.ExecuteNonQuery();
            }
            
        }

        /// <summary>
        /// Uses the caller's table instead of creating one, so the number of passes follows the
        /// number of ids inserted for the exclude list.
        /// </summary>
        private sealed class SourceSetIdCleaner : BatchCleaner<SourceSetIdTempTable>
        {
            private readonly SourceSetIdTempTable srcPaths;

            public SourceSetIdCleaner(CleanupOperator o, int limit, SourceSetIdTempTable srcPaths) : base(o, limit)
            {
                this.srcPaths = srcPaths;
            }

            protected override SourceSetIdTempTable CreateTable()
            {
                owner.CheckDisposedOrCancelled();
                return srcPaths;
            }

            /// <summary>
            /// The FormatStatusE row count is discarded; only the FormatStatusD count is returned
            /// and summed.
            /// </summary>
            protected override int DeleteOnecmd(SQLiteCommand cmd, string tableName)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusE(tableName, GetBatchSize());
                cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusD(tableName, GetBatchSize());
                
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the same two statements as ClassificationCleaner but without the conditional middle
        /// statement, and on a PathTempTable instead of a timestamp table.
        /// </summary>
        private sealed class SourceSetCleaner : BatchCleaner<PathTempTable>
        {
            private readonly string srcPathsTable;

            public SourceSetCleaner(CleanupOperator o, int limit, string srcPathsTable) : base(o, limit)
            {
                this.srcPathsTable = srcPathsTable;
            }

            protected override PathTempTable CreateTable()
            {
                owner.CheckDisposedOrCancelled();
                return MakeTempTable(() => new PathTempTable(owner, srcPathsTable));
            }

            /// <summary>
            /// The FormatStatusY count is ignored; only the FormatStatusX count is reported.
            /// </summary>
            protected override int DeleteOnecmd(SQLiteCommand cmd, string tableName)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusY(tableName, GetBatchSize());
                cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();
                cmd.CommandText = MessageFormatter.FormatStatusX(tableName, GetBatchSize());
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Subclasses supply the table through CreateTable and the per-batch statements through
        /// DeleteOnecmd; the loop, cancellation checks and locking live here.
        /// </summary>
        private abstract class BatchCleaner<T> where T : TempTable
        {
            /// <summary>
            /// Rows per batch, fixed from the limit argument and passed into every generated
            /// statement.
            /// </summary>
            private int batchSize;
            protected readonly CleanupOperator owner;

            protected abstract T CreateTable();

            protected abstract int DeleteOnecmd(SQLiteCommand cmd, string tableName);

            public BatchCleaner(CleanupOperator o, int limit)
            {
                owner = o;
                SetBatchSize(limit);
            }

            protected void SetBatchSize(int value)
            {
                batchSize = value;
            }

            public int GetBatchSize()
            {
                return batchSize;
            }

            /// <summary>
            /// Disposes the table returned by CreateTable whether the loop finishes or throws.
            /// </summary>
            public int Execute()
            {
                using (var table = CreateTable())
                {
                    return ExecuteBatches(table, GetBatchSize());
                }
            }

            /// <summary>
            /// limit must be positive: the pass count divides by size, and a zero size throws
            /// DivideByZeroException.
            /// </summary>
            protected virtual int ExecuteBatches(T table, int size)
            {
                owner.CheckDisposedOrCancelled();
                // An empty table returns 0 without taking the writer lock or running any
                // statement.
                if (table.Count == 0)
                {
                    return 0;
                }

                var deletedCount = 0;
                // Makes Count / size + 1 passes with integer division: Count 250 with size 100
                // gives passes 0, 1 and 2, and Count 200 also gives 3, the last of which may
                // delete nothing.
                for (var i = 0; i <= table.Count / size; i++)
                {
                    // Checked between passes so a cancellation stops before the next lock is
                    // taken, while passes already done stay committed.
                    owner.ThrowIfCancellationRequested();
                    deletedCount += DeleteBatch(table, size);
                }

                return deletedCount;
            }

            /// <summary>
            /// Holds the writer lock only for one batch's statements, so other lock holders can get
            /// in between batches.
            /// </summary>
            protected virtual int DeleteBatch(T table, int size)
            {
                owner.CheckDisposedOrCancelled();
                // Starts null so the finally block releases only a lock that was actually
                // acquired; if AcquireWriterLock throws, nothing is released.
                ILockInfo lockInfo = null;
                try
                {
                    lockInfo = owner.AcquireWriterLock();
                    using (var cmd = owner.conn.GetSqlCommand())
                    {
                        var deletedCount = DeleteOnecmd(cmd, table.TableName);
                        // A cancellation here throws after the delete ran but before the
                        // FormatRecord statement, and the finally block still releases the lock.
                        owner.ThrowIfCancellationRequested();
                        cmd.Parameters.Clear();
                        // Runs on the temp table with the same batch size, still under the lock,
                        // before the deleted count is returned.
                        cmd.CommandText = MessageFormatter.FormatRecord(table.TableName, size);
                        cmd.ExecuteNonQuery();
                        return deletedCount;
                    }
                }
                finally
                {
                    if (lockInfo != null)
                    {
                        owner.rwLock.ReleaseLock(lockInfo);
                    }
                }
            }
        }
    }
}
