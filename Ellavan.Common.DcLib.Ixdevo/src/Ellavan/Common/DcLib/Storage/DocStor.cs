#region Using directives

using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.Common.DcLib.Utils;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;

#endregion


namespace Ellavan.Common.DcLib.Storage
{


public partial class DocStor : IDisposable
{
    /// <summary>
    /// Set only by the file constructor; it stays null for an in-memory store.
    /// </summary>
    public readonly string FolderPath;

    private readonly Options options;
    /// <summary>
    /// The same lock is passed to every operator and taken for writing by vacuum and by file
    /// replacement, so those two exclude each other.
    /// </summary>
    private readonly AsyncRwLock rwLock = new AsyncRwLock(false);
    private readonly ILog trace;

    private readonly DbConnectionSettings dbSettings;
    /// <summary>
    /// This long-lived pool uses the logging provider, while the short-lived pools elsewhere use
    /// DefaultConnectionProvider and so bypass OnConnLog.
    /// </summary>
    private readonly ConnectionPool conPool;
    private bool disposed = false;

    private DocStor( string path, Options opt, ILog trace )
    {
        this.trace = trace;
        options = opt;

        trace.Info(string.Format("Init; path '{0}'; AsyncNoJournal:{1};", path, opt.AsyncNoJournal));

        trace.Info("DcSQLiteWrappers.SQLiteGlobals.TempDir: " + SQLiteGlobals.TempDir );

        // The store refuses to start without a SQLite temp folder, before any directory or setting
        // is created.
        if ( SQLiteGlobals.TempDir == null )
        {
            trace.Error("Temporary folder not defined; please set System.Data.SQLite.SQLiteTempFolder environment variable accordingly");
            throw new InvalidOperationException("Temporary folder not defined; please set System.Data.SQLite.SQLiteTempFolder environment variable accordingly");
        }


        FolderPath = path;
        Directory.CreateDirectory(path);

        // AsyncNoJournal selects journal off and synchronous off instead of WAL; both branches use
        // the same file name inside the folder.
        if ( opt.AsyncNoJournal )
            dbSettings = GetDbSettingsAsyncNoJournal(PathCombiner.CombinePaths(path, new string[] { TheFileName }), opt.ExclusiveLock);
        else
            dbSettings = GetDbSettings(PathCombiner.CombinePaths(path, new string[] { TheFileName }), opt.ExclusiveLock);

        TracePragmas();

        IConnectionProvider connProv = new CustomConnectionProvider(dbSettings, OnConnLog );

        conPool = new ConnectionPool(connProv);
    }

    private DocStor( ILog trace )
    {
        this.trace = trace;

        trace.Info("Init in-memory database");

        dbSettings = GetTransientDbSettings();

        TracePragmas();

        IConnectionProvider connProv = new CustomConnectionProvider(dbSettings, OnConnLog);

        conPool = new ConnectionPool(connProv);

        // The database lives only while a connection to it is open; this one goes back to the
        // pool open and stays there until the store is disposed.
        conPool.GetConnection().Dispose();
    }

    private void TracePragmas()
    {
        trace.Info("Db Connection String: " + dbSettings.ConnString);

        trace.Info(string.Format("ExecCmdTimeout = {0}s", dbSettings.DefautRetryTimeout));

        foreach( var item in dbSettings.PragmaList )
            trace.Info("\tPRAGMA " + item.Key + "=" + item.Value + ";");

    }

    private void OnConnLog( object sender, LogEventArgs e )
    {
        // Log events with error code 17 are dropped; all others are written at info level.
        if ( e.ErrorCode.Equals(17) )
            return;

        trace.Info("DB Log: " + e.Message);
    }

    /// <summary>
    /// Builds the in-memory store and creates its tables. An exception from table creation is
    /// rethrown, or replaced by OperationCanceledException when ct was cancelled.
    /// </summary>
    public static DocStor OpenInMemory( ILog trace, CancellationToken ct )
    {
        DocStor sd = null;
        TryCatchPass(sd,
        ()=>{
            sd = new DocStor(trace);
            sd.CreateTables(ct);
        },
        ct);
        return sd;
    }

    public static DocStor Open(
        string path,
        Options opt,
        ILog trace,
        CancellationToken ct )
    {
        DocStor sd = null;
        TryCatchPass(sd,
        ()=>{
            sd = new DocStor(path, opt, trace);
            sd.CreateTables(ct);
        },
        ct);
        return sd;
    }

    /// <summary>
    /// After a failure it disposes toDispose if non-null, then rethrows. A non-cancellation error
    /// becomes OperationCanceledException when ct is already set, so a command interrupted through
    /// ct shows up as a cancellation.
    /// </summary>
    private static void TryCatchPass<T>( T toDispose, Action code, CancellationToken ct ) where T : IDisposable
    {
        try 
        {
            code();
        }
        catch( Exception e )
        {
            if ( toDispose != null)
                toDispose.Dispose();
            if( e is OperationCanceledException )
                throw;
            ct.ThrowIfCancellationRequested();
            throw;
        }
    }

    /// <summary>
    /// Creates tables and runs the integrity test. On a SQLite error it rethrows cancellation,
    /// Locked, and any code other than Corrupt or NotADb, so only a damaged or non-database file is
    /// deleted and its schema recreated. Non-SQLite exceptions pass through untouched.
    /// </summary>
    private void TryReset( CancellationToken ct )
    {
        try
        {
            trace.Info("Checking database integrity at start...");

            CreateTables(ct);

            int innerTimeout = 20000;

            trace.Info(string.Format("Setting timeout = {0}", innerTimeout));

            PerformIntegrityTest(ct);

            trace.Info("Check is fine");
        }
        catch( SQLiteException e )
        {
            ct.ThrowIfCancellationRequested();

            if ( e.ResultCode == SQLiteErrorCode.Locked )
                throw;

            if ( e.ResultCode != SQLiteErrorCode.Corrupt && e.ResultCode != SQLiteErrorCode.NotADb )
                throw;

            string dbPath = PathCombiner.CombinePaths(FolderPath, new string[] { TheFileName });

            trace.Error("Integrity error => database file considered as irreparably damaged and will be reset\n"
                        + "Original file will be backed up as " + dbPath + ".bak.\n"
                        + "Error was '" + e.Message + "'\n"
                        + "If the error occurs again, it means that INCORRECT Operating System settings are used; please ensure that no antivirus or backup or synch software locks the file;");
            // The schema is recreated at the same path; any failure in this second attempt
            // propagates.
            File.Delete(dbPath);
            trace.Info("Checking database integrity again after reset");
            CreateTables(ct);
            trace.Info("Check is fine");
        }

    }

    /// <summary>
    /// Works like Open, but tables are created through TryReset, which also tests integrity and may
    /// delete a damaged file.
    /// </summary>
    public static DocStor OpenWithIntegrityCheckAndReset(
        string path,
        Options opt,
        ILog trace,
        CancellationToken ct )
    {
        DocStor sd = null;
        TryCatchPass(sd,
        ()=>{
            sd = new DocStor(path, opt, trace);
            sd.TryReset(ct);
        },
        ct);
        return sd;
    }


    /// <summary>
    /// Rebuilds the database file under the writer lock. Pooled connections are closed, the
    /// VacuumInto statement writes a copy to a random name under the reset subfolder, and that copy
    /// then replaces the original. The lock is held through the delete and the move, which keeps
    /// other lock holders away while the file is briefly absent.
    /// </summary>
    private void RemoveDbFiles( CancellationToken ct )
    {
        CheckDisposed();

        DbConnectionSettings connSettings = dbSettings.Clone();

        Directory.CreateDirectory(PathCombiner.CombinePaths(FolderPath, new string[] { "reset" }));
        string tmpPath = PathCombiner.CombinePaths(FolderPath, new string[] { "reset", Path.GetRandomFileName() });
        DefaultConnectionProvider connProv = new DefaultConnectionProvider(connSettings);

        ILockInfo lkInfo = null;
        try 
        {
            lkInfo = rwLock.AcquireWriterLock(CancellationAdapter.ToCancellationToken(ct));
            // Closed so that the pool holds no connection to the file that is about to be deleted.
            conPool.CloseConnections();
            using (SQLiteConnection conn = connProv.CreateConnection())
            using (ct.Register(conn.Cancel))
            using (SQLiteCommand comm = new SQLiteCommand(VacuumCleaner.VacuumInto(tmpPath),conn))
            {
                comm.ExecuteNonQuery();
            }
            File.Delete(dbSettings.FilePath);
            File.Move(tmpPath, dbSettings.FilePath);
        }
        finally
        {
            if( lkInfo != null )
                rwLock.ReleaseLock(lkInfo);
        }
    }

    /// <summary> Use DbOperator for querying, DocMan as well. </summary>
    public DbOperator CreateDbOperator()
    {
        CheckDisposed();
        // The operator takes a pooled connection and disposes it along with itself, which returns
        // it to the pool as the in-memory constructor relies on.
        return new DbOperator(conPool.GetConnection(), rwLock, trace);
    }

    /// <summary>
    /// Runs the SummaryBuilder.Summary script in one committed transaction on a connection from a
    /// throwaway pool, so the main pool keeps nothing from it. The connection and the pool are
    /// disposed even on failure.
    /// </summary>
    private void CreateTables( CancellationToken ct )
    {
        CheckDisposed();

        ConnectionPool pool = new ConnectionPool(new DefaultConnectionProvider(dbSettings));

        try
        {
            ISQLiteConnection conn = default(ISQLiteConnection);

            try
            {
                conn = pool.GetConnection();

                // Cancelling ct interrupts the command through conn.Cancel. The resulting
                // exception reaches TryCatchPass or TryReset, which report it as cancellation once
                // ct is set.
                using (ct.Register(conn.Cancel))
                using (ITransaction tr = conn.BeginTransaction())
                {
                    conn.GetSqlCommand(SummaryBuilder.Summary).ExecuteNonQuery();
                    tr.Commit();
                }
            }
            finally
            {
                if ( conn != null )
                    ((IDisposable) conn).Dispose();
            }
        }
        finally
        {
            ((IDisposable) pool).Dispose();
        }
    }

    private static DbConnectionSettings GetDbSettingsInMemory( string path )
    {
        var settn = new DbConnectionSettings(path);
        settn.SetPragma("locking_mode", "exclusive");
        settn.SetPragma("foreign_keys", "on");
        settn.SetPragma("synchronous", "normal");
        return settn;
    }

    /// <summary>
    /// Write-ahead logging with synchronous normal lets readers work alongside one writer.
    /// needsExclusiveLock only turns off automatic WAL checkpoints, and locking_mode stays normal
    /// either way.
    /// </summary>
    private static DbConnectionSettings GetDbSettings( string path, bool needsExclusiveLock )
    {
        var settn = new DbConnectionSettings(path);
        settn.SetPragma("locking_mode", "normal");
        settn.SetPragma("journal_mode", "wal");
        settn.SetPragma("synchronous", "normal");
        settn.SetPragma("foreign_keys", "on");
        if( needsExclusiveLock ) 
            settn.SetPragma("wal_autocheckpoint", "0");
        settn.SetPragma("auto_vacuum", "none");
        return settn;
    }

    /// <summary>
    /// With no rollback journal and no syncing to disk, a crash during a write can leave the file
    /// corrupt, which is the case TryReset deletes.
    /// </summary>
    private static DbConnectionSettings GetDbSettingsAsyncNoJournal( string path, bool needsExclusiveLock )
    {
        var settn = new DbConnectionSettings(path);
        settn.SetPragma("locking_mode", "normal");
        settn.SetPragma("journal_mode", "off");
        settn.SetPragma("synchronous", "off");
        if( needsExclusiveLock )
            settn.SetPragma("wal_autocheckpoint", "0");
        settn.SetPragma("foreign_keys", "on");
        settn.SetPragma("auto_vacuum", "none");
        return settn;
    }

    /// <summary>
    /// An in-memory database under a name of its own, in shared cache, so the pooled connections
    /// and the one-off connections in CreateTables, vacuum and cleanup all see the same tables.
    /// </summary>
    private static DbConnectionSettings GetTransientDbSettings()
    {
        // The N format gives 32 hex digits without hyphens, so each in-memory store gets a
        // database name of its own.
        var settn = new DbConnectionSettings(Guid.NewGuid().ToString("N"))
        {
            FileMode = "memory"
        };
        settn.SetPragma("synchronous", "off");
        settn.SetPragma("foreign_keys", "on");
        return settn;
    }

    private static DbConnectionSettings GetTransientDbSettings( string path )
    {
        var settn = new DbConnectionSettings(@"file:" + path)
        {
            FileMode = "nonexistent"
        };
        settn.SetPragma("synchronous", "off");
        settn.SetPragma("foreign_keys", "on");
        return settn;
    }

    /// <summary>
    /// Tests on a separate short-lived connection through a DbOperator that shares the store's
    /// lock; ct cancels the operator, and 20000 is passed to TestIntegrity.
    /// </summary>
    public void PerformIntegrityTest( CancellationToken ct )
    {
        ConnectionPool pool = new ConnectionPool(new DefaultConnectionProvider(dbSettings));

        try
        {
            ISQLiteConnection conn = default(ISQLiteConnection);
            try
            {
                conn = pool.GetConnection();

                using (DbOperator op = new DbOperator(conn, rwLock, trace))
                using (ct.Register(op.Cancel))
                    op.TestIntegrity(20000);
            }
            finally
            {
                if ( conn != null )
                    ((IDisposable) conn).Dispose();
            }
        }
        finally
        {
            ((IDisposable) pool).Dispose();
        }
    }

    /// <summary>
    /// Vacuums through a short-lived connection whose settings copy has journal_mode off, leaving
    /// the store's own settings untouched; VacuumOperator holds the writer lock throughout.
    /// </summary>
    public void PerformVacuum( CancellationToken ct )
    {
        CheckDisposed();

        DbConnectionSettings tmpSettings = dbSettings.Clone();
        tmpSettings.SetPragma("journal_mode", "off");
        ConnectionPool pool = new ConnectionPool(new DefaultConnectionProvider(tmpSettings));

        try 
        {
            using (VacuumOperator vac = new VacuumOperator(pool.GetConnection(), rwLock))
            using (ct.Register(vac.Cancel))
                vac.PerformVacuum();
        }
        finally
        {
            ((IDisposable) pool).Dispose();
        }
    }

    /// <summary>
    /// Both overloads share DoCleanup and differ only in which CleanupOperator call runs.
    /// </summary>
    public void PerformCleanup( DateTime tsLimit, int limit, CancellationToken ct )
    {
        DoCleanup(((c) => c.CleanupAll(tsLimit, limit)), ct);
    }

    /// <param name="srcSetIdExcludeList">Enumerable of source set ids that shouldn't be deleted</param>
    /// <param name="limit">Delete limit bytes</param>
    /// <param name="ct"></param>
    public void PerformCleanup( System.Collections.Generic.IEnumerable<long> srcSetIdExcludeList, int limit, CancellationToken ct )
    {
        DoCleanup(((c) => c.CleanupSourceSets(srcSetIdExcludeList, limit)), ct);
    }

    /// <summary>
    /// Runs the given cleanup on a throwaway connection with synchronous off, cloned so the main
    /// settings stay unchanged. ct cancels the operator, and the operator and pool are disposed
    /// whatever code throws.
    /// </summary>
    private void DoCleanup( Action<CleanupOperator> code, CancellationToken ct )
    {
        CheckDisposed();

        var tempSettings = dbSettings.Clone();
        tempSettings.SetPragma("synchronous", "off");
        ConnectionPool pool = new ConnectionPool(new DefaultConnectionProvider(tempSettings));

        try 
        {
            using (CleanupOperator vac = new CleanupOperator(pool.GetConnection(), rwLock, trace))
            using (ct.Register(vac.Cancel))
                code(vac);
        }
        finally
        {
            ((IDisposable) pool).Dispose();
        }
    }


    protected void CheckDisposed()
    {
        if (disposed)
            throw new ObjectDisposedException(nameof(DocStor));
    }

    /// <summary>
    /// Only the main pool is disposed here, because each short-lived pool is disposed by the method
    /// that made it; afterwards the methods that check disposal throw ObjectDisposedException.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {    
        if ( disposed )
            return;

        if ( disposing && conPool != null )
            conPool.Dispose();

        disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
    }


    /// <summary>
    /// Runs the vacuum statement on its own connection while holding the shared writer lock, so it
    /// never overlaps other writer-lock holders.
    /// </summary>
    public class VacuumOperator : DbOperatorBase
    {
        public VacuumOperator( ISQLiteConnection conn, AsyncRwLock rwLock )
            : base(conn, rwLock)
        {
        }

        public void PerformVacuum()
        {
            // Disposal and cancellation are checked before waiting. The lock wait is handed the
            // operator's own token, so Cancel reaches both the wait and the running statement.
            CheckDisposedOrCancelled();

            ILockInfo lkInfo = null;
            try 
            {
                lkInfo = rwLock.AcquireWriterLock(cancelToken);
                conn.GetSqlCommand(SqlText.VacuumDatabase).ExecuteNonQuery();
            }
            finally
            {
                if( lkInfo != null )
                    rwLock.ReleaseLock(lkInfo);
            }
            
        }
    }

}

}
