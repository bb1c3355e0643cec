using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.Common.DcLib.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// SQLite wrappers (Ellavan.Common.DcLib.SQLiteWrappers) on the served System.Data.SQLite with the
    /// native libe_sqlite3.so under Mono: a store file written and read back through the pool, its
    /// transactions and pooled connections, and the store's reader/writer lock.
    /// </summary>
    public class P044DcLibTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "P044-" + Guid.NewGuid().ToString("N"));

        public P044DcLibTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private static List<string> ReadNames(ISQLiteConnection conn)
        {
            var names = new List<string>();
            using (var reader = conn.GetSqlCommand("SELECT name FROM item ORDER BY id").ExecuteReader())
                while (reader.Read())
                    names.Add(reader.GetString(0));
            return names;
        }

        [Fact]
        public void StoreIsWrittenInATransactionAndReadBackFromTheFile()
        {
            var settings = new DbConnectionSettings(Path.Combine(dir, "store.db"));
            using (var pool = new ConnectionPool(settings))
            {
                using (var conn = pool.GetConnection())
                using (var tr = conn.BeginTransaction())
                {
                    conn.GetSqlCommand("CREATE TABLE item (id INTEGER PRIMARY KEY, name TEXT NOT NULL)").ExecuteNonQuery();
                    foreach (var name in new[] { "alpha", "beta" })
                    {
                        // The prepared statement is cached; its parameters are cleared on each reuse.
                        var insert = conn.GetSqlCommand("INSERT INTO item (name) VALUES (@name)");
                        insert.Parameters.AddWithValue("@name", name);
                        insert.ExecuteNonQuery();
                    }
                    Assert.Equal(2, conn.LastInsertedRow);
                    Assert.Equal(1, conn.Changes);
                    tr.Commit();
                }
                // The settings' pragmas were applied when the connection was opened.
                using (var conn = pool.GetConnection())
                    Assert.Equal("wal", (string)conn.GetSqlCommand("PRAGMA journal_mode").ExecuteScalar());
            }

            using (var pool = new ConnectionPool(new CustomConnectionProvider(settings, (s, e) => { })))
            using (var conn = pool.GetConnection())
                Assert.Equal(new[] { "alpha", "beta" }, ReadNames(conn));
        }

        [Fact]
        public void UncommittedTransactionIsRolledBack_AndAReturnedConnectionRefusesUse()
        {
            using (var pool = new ConnectionPool(new DbConnectionSettings(Path.Combine(dir, "rollback.db"))))
            {
                var conn = pool.GetConnection();
                conn.GetSqlCommand("CREATE TABLE item (id INTEGER PRIMARY KEY, name TEXT NOT NULL)").ExecuteNonQuery();
                using (conn.BeginTransaction())
                    conn.GetSqlCommand("INSERT INTO item (name) VALUES ('lost')").ExecuteNonQuery();
                // Left without Commit: the row is gone, and the next transaction is a real one again.
                using (var tr = conn.BeginTransaction())
                {
                    conn.GetSqlCommand("INSERT INTO item (name) VALUES ('kept')").ExecuteNonQuery();
                    tr.Commit();
                }
                Assert.Equal(new[] { "kept" }, ReadNames(conn));

                conn.Dispose();
                Assert.Throws<ObjectDisposedException>(() => conn.GetSqlCommand("SELECT 1"));
                // The pool hands the same open connection out again under a new wrapper.
                using (var again = pool.GetConnection())
                    Assert.Equal(new[] { "kept" }, ReadNames(again));
            }
        }

        [Fact]
        public void LockLetsReadersShare_AndTimesOutAgainstTheOtherKind()
        {
            var rwLock = new AsyncRwLock();
            var r1 = rwLock.AcquireReaderLock(null);
            var r2 = rwLock.AcquireReaderLock(TimeSpan.Zero, null);
            Assert.Equal(LockType.Reader, r2.LockType);
            Assert.Throws<TimeoutException>(() => rwLock.AcquireWriterLock(TimeSpan.Zero, null));
            rwLock.ReleaseLock(r1);
            rwLock.ReleaseLock(r2);

            var w = rwLock.AcquireWriterLock(TimeSpan.Zero, null);
            Assert.Equal(LockType.Writer, w.LockType);
            Assert.Throws<TimeoutException>(() => rwLock.AcquireReaderLock(TimeSpan.FromMilliseconds(100), null));
            rwLock.ReleaseLock(w);
            rwLock.ReleaseLock(rwLock.AcquireReaderLock(TimeSpan.Zero, null));
        }
    }
}
