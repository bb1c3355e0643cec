/*
 * Prunes temporary snapshot copies for one tenant and one scope item. Retention runs two passes in
 * turn, each through SnapshotTempSynchronizedExecutor, keyed first by the tenant name and then by
 * the scope item id. Each pass finds the current snapshot scope directory and removes data temp
 * files created more than three days ago. It then keeps only the ten newest of the rest and
 * removes Teams directories whose time matches no snapshot in that directory. The item pass is
 * skipped when its directory does not exist, while the tenant pass runs without that check.
 */
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.TempFile;
using Ellavan.Common;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.IO;
using Trace = System.Diagnostics.Trace;

namespace Ellavan.O365.AzureAd.Snapshot
{
    class SnapshotTempRetentionManager
    {
        /// <summary>
        /// Supplies the tenant name, the scope item id and the short-term archive path used by both
        /// passes.
        /// </summary>
        private readonly SnapshotTempRetentionSettings _settings;

        public SnapshotTempRetentionManager( SnapshotTempRetentionSettings settings )
        {
            _settings = settings;
        }

        /// <summary>
        /// Age limit in days for temp data files, measured from their creation time.
        /// </summary>
        public static readonly int SnapshotRetainDays = 3;
        /// <summary>
        /// Number of newest temp data files kept after the age pass.
        /// </summary>
        public static readonly int SnapshotRetainCount = 10;

        public void Retention()
        {
            SnapshotTempSynchronizedExecutor.ExecuteRetentionAction(_settings.TenantName, TenantDataTempRetention);
            SnapshotTempSynchronizedExecutor.ExecuteRetentionAction(_settings.ScopeItemId.ToString(), GroupItemTempRetention);
        }

        private static void DoTeamsRetention( string currentSnapshotTempDirectory )
        {
            // Reuses the main retention class on the temp folder without settings and runs only
            // its Teams step, so Teams directories are matched against the snapshots found in that
            // temp folder.
            var snapshotRetentionManager = new SnapshotRetentionManager( currentSnapshotTempDirectory );
            snapshotRetentionManager.RetainAbandonedTeamsSafe();
        }

        private void DoDataTempFilesRetention( string directory )
        {
            Trace.TraceInformation( Resources.OldTempFilesRetention );
            try
            {
              // The age pass runs before the count pass, so the ten files kept are the newest
              // among those created within the last three days.
              RemoveOldDataTempFiles( directory );
              RemoveAbandonedFilesOverSnapshotCount( directory );
            }
            catch( Exception e )
            {
              Trace.TraceError( Resources.OldTempFilesRetentionFailed + e );
              // If an exception reaches this handler, every file matching DataFilesPattern in the
              // directory is deleted as a fallback.
              FileHelper.DeleteFilesSafe( directory, Resources.DataFilesPattern );
            }
            Trace.TraceInformation( Resources.OldTempFilesRetentionFinished );
        }

        private void RemoveOldDataTempFiles( string tempRepository )
        {
            // Logs and swallows its own errors, so the count pass still runs after a failure here.
            try
            {
                Trace.TraceInformation( Resources.RemovingOldTempFiles );
                var until = DateTime.UtcNow;
                // A run at noon on day 4 gives a cutoff of noon on day 1, and files created
                // strictly before it are removed.
                var fromDateUtc = until.AddDays( -SnapshotRetainDays );
                Trace.TraceInformation( Resources.FilterFilesOld + fromDateUtc.ToString() + Resources.Dots );
                var foundFiles = new List< FileInfo >();
                // Lists files matching FilesReasonFilter, the same set that the count pass ranks.
                var fileRepository = new DateTimeFileRepositoryManager( tempRepository, Resources.FilesReasonFilter );
                var paths = fileRepository.GetFiles();
                foreach ( var path in paths )
                {
                    var fileInfo = new FileInfo( path );
                    foundFiles.Add( fileInfo );
                }
                var garbage = new List< FileInfo >();
                foreach ( var file in foundFiles )
                {
                    if ( file.CreationTimeUtc < fromDateUtc )
                    {
                        garbage.Add( file );
                    }
                }

                foreach ( var file in garbage )
                {
                    Trace.TraceInformation( Resources.ForRetentionFound + file.FullName + Resources.Dots );
                    FileHelper.DeleteFileSafe( file.FullName );
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError( Resources.RetentionTempOldFilesError + e );
            }
        }

        private void RemoveAbandonedFilesOverSnapshotCount( string tempRepository )
        {
            try
            {
                // Formatted only for the trace; file selection uses FilesReasonFilter.
                var reasonFilter = String.Format(Resources.CorrectFilesReasonFilter, SnapshotRetainCount );
                Trace.TraceInformation( reasonFilter );
                var foundFiles = new List< FileInfo >();
                var fileRepository = new DateTimeFileRepositoryManager(tempRepository, Resources.FilesReasonFilter);
                var paths = fileRepository.GetFiles();
                foreach( var path in paths )
                {
                    var fileInfo = new FileInfo( path );
                    foundFiles.Add( fileInfo );
                }
                // Sorts newest first, because the comparison takes the second argument's time
                // against the first's.
                foundFiles.Sort((e, s) => s.CreationTimeUtc.CompareTo( e.CreationTimeUtc ));
                if ( foundFiles.Count <= SnapshotRetainCount )
                {
                    return;
                }
                // Indexes from SnapshotRetainCount onward hold the oldest files. With 13 files,
                // indexes 10 to 12, the three oldest, are deleted.
                for ( var i = SnapshotRetainCount; i < foundFiles.Count; i++ )
                {
                    Trace.TraceInformation( Resources.ForRetentionFound + foundFiles[ i ].FullName + Resources.Dots );
                    FileHelper.DeleteFileSafe( foundFiles[ i ].FullName);
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError( Resources.RetentionTempOverCountFilesError + e );
            }
        }

        private static void DoDirectoriesRetention( string tempDatafileLocation, IEnumerable<SnapshotInformation> snapshots)
        {
            var directories = Directory.GetFiles(tempDatafileLocation, Resources.DataFilesPattern);
            foreach (var path in directories)
            {
                var exist = false;
                foreach (var snapshot in snapshots)
                {
                    if (string.Equals(path, snapshot.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    Trace.TraceInformation(Resources.ForRetentionFound + path + Resources.Dots);
                    FileHelper.DeleteFileSafe(path);
                }
            }
        }

        private void TenantDataTempRetention()
        {
            Trace.TraceInformation(Resources.RetentionTempDirectoriesStart + _settings.TenantName );
            // Built from the tenant name with the flag set to true, whereas the item pass uses the
            // scope item id and false.
            var fileRepository = new TempRepositoryManager(_settings.ShortTermArchivePath, _settings.TenantName, true);
            var currentSnapshotTempDirectory = fileRepository.GetCurrentSnapshotDataScopeDirectoryPath();

            DoDataTempFilesRetention(currentSnapshotTempDirectory);
            DoTeamsRetention( currentSnapshotTempDirectory );

            Trace.TraceInformation(Resources.RetentionTempDirectoriesEnd + _settings.TenantName);
        }

        private void GroupItemTempRetention()
        {
            Trace.TraceInformation(Resources.RetentionTempGroupDirectoriesStart + _settings.ScopeItemId);
            var fileRepository = new TempRepositoryManager(_settings.ShortTermArchivePath, _settings.ScopeItemId.ToString(), false);
            var currentSnapshotTempDirectory = fileRepository.GetCurrentSnapshotDataScopeDirectoryPath();
            // When the item scope directory is absent, the pass only logs its start and end.
            if (Directory.Exists( currentSnapshotTempDirectory ))
            {
                 DoDataTempFilesRetention(currentSnapshotTempDirectory);
                 DoTeamsRetention( currentSnapshotTempDirectory );
            }
            Trace.TraceInformation(Resources.RetentionTempGroupDirectoriesEnd + _settings.ScopeItemId);
        }
    }
}
