/*
 * Deletes aged or orphaned snapshot data under one snapshot folder. DoRetention runs five steps in
 * a fixed order, and RetainSafe wraps each one, so an exception in one step is logged and the next
 * step still runs. The steps remove, in turn: old data files, main snapshot files, Teams
 * directories, membership directories, and archive parts created more than four days ago. The
 * main-file, Teams and membership steps share one pattern. They parse a UTC time from each file or
 * directory name, group the entries by that time, and then delete every group whose time is absent
 * from the current snapshot list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common;
using Ellavan.Common.Services.IO;
using Trace = System.Diagnostics.Trace;

namespace Ellavan.O365.AzureAd.Snapshot
{
    class SnapshotRetentionManager
    {
        /// <summary>
        /// Root of every scan here: the snapshot list, the data-file repositories and the directory
        /// searches all start from this path.
        /// </summary>
        private readonly string _snapshotFolderPath;
        /// <summary>
        /// May be null, as when SnapshotTempRetentionManager builds this class with only a folder
        /// path.
        /// </summary>
        private readonly AzureAdCollectorSettings _collectorsSettings;

        public SnapshotRetentionManager( string snapshotFolderPath, AzureAdCollectorSettings settings = null)
        {
            _snapshotFolderPath = snapshotFolderPath;
            _collectorsSettings = settings;
        }

        public static readonly double RetentionDays = 30d;

        public void DoRetention()
        {
            Trace.TraceInformation(Resources.RetenttionSnapshotsStart);
            // Runs first. Each later step calls GetSnapshotsDates again rather than reusing a
            // list, so it compares against the snapshots reported after this deletion.
            RetainSafe(RetainDataFiles, Resources.DataFiles);
            RetainSafe(() =>
            {
              // Existing snapshot times. A group of files is kept only when one of these equals
              // its parsed time exactly; DateTime equality compares ticks and ignores Kind.
              var snapshotsDates = GetSnapshotsDates();
              // Groups every main file by the time parsed from its name. Names that do not split
              // into six parts fall under DateTime.MinValue, and that group is removed too unless
              // some snapshot has that time.
              var filesAndDates = GetSnapshotsFilesAndDatesToDelete(GetSnapshotMainFiles());
              var filesDatesToDelete = GetSnapshotsToDelete(filesAndDates.Keys, snapshotsDates);

              foreach (var fileDate in filesDatesToDelete)
              {
                // GetSnapshotsToDelete yields only keys of this dictionary, so this guard only
                // skips a key that is not found.
                if (!filesAndDates.TryGetValue(fileDate, out var files))
                {
                  continue;
                }
                foreach (var file in files)
                {
                  FileHelper.DeleteFileSafe( file, true );
                }
              }
            }, Resources.SnapshotMainFiles);
            // Teams directories, then membership directories; both use the same time matching as
            // the main-file step above.
            RetainAbandonedTeamsSafe();
            RetainAbandonedMembershipSafe();
            // Uses a fixed four-day age rather than the configured retention.
            RetainSafe(RetainSnapshotArchiveSubparts, Resources.ArchiveSubparts);
            Trace.TraceInformation(Resources.RetenttionSnapshotsEnd);
        }

        /// <summary>
        /// SnapshotTempRetentionManager also calls this on a temp folder, where it runs alone
        /// without the other steps.
        /// </summary>
        public void RetainAbandonedTeamsSafe()
        {
            RetainSafe(() =>
            {
              var snapshotsDates = GetSnapshotsDates();
              var directoriesAndDates = GetTeamsSnapshotDirectoriesToDelete(GetTeamsSnapshotsDirectories());
              var directoriesDatesToDelete = GetSnapshotsToDelete(directoriesAndDates.Keys, snapshotsDates);

              foreach (var directoryDate in directoriesDatesToDelete)
              {
                if (!directoriesAndDates.TryGetValue(directoryDate, out var directory))
                {
                  continue;
                }
                FileHelper.DeleteDirectorySafe( directory, true, true );
              }
            }, Resources.OrphanTeams);
        }

        public void RetainAbandonedMembershipSafe()
        {
            RetainSafe(RemoveMembershipDirectories, Resources.MembershipsAbandoned );
        }

        /// <summary>
        /// Logs the start and end of one step and turns any exception into an error trace naming
        /// that step, so DoRetention carries on with the next step.
        /// </summary>
        private void RetainSafe(Action retainAction, string retainedEntity)
        {
            try
            {
                Trace.TraceInformation(Resources.RetentionStart + retainedEntity + Resources.Dots);
                retainAction();
                Trace.TraceInformation(Resources.RetentionEnd + retainedEntity + Resources.Dots);
            }
            catch (Exception e)
            {
                Trace.TraceError(Resources.RetentionError + retainedEntity + Resources.RetentionErrorDetails + e);
            }
        }

        /// <summary>
        /// Removes every snapshot whose time is older than the configured retention days before now
        /// (RetentionDays when no settings are given); at 30 days, a
        /// run at noon on day 31 drops anything from before noon on day 1.
        /// </summary>
        private void RetainDataFiles()
        {
            var timeOfCurrentSnapshot = DateTime.UtcNow;
            var allSnapshots = GetAllSnapshots();
            // The cutoff uses the configured retention, or RetentionDays when no settings are given.
            var dataRetentionSettings = _collectorsSettings == null ? RetentionDays : _collectorsSettings.RetentionSettings.StateInTimeRetentionDays;
            var timeToRemoveSnapshots = timeOfCurrentSnapshot.AddDays(-dataRetentionSettings);
            var groupsAllFiles = SnapshotInformationHelper.Filter(allSnapshots, DateTime.MinValue, timeToRemoveSnapshots);
            foreach (var file in groupsAllFiles)
            {
                var fileName = file.Name;
                FileHelper.DeleteFileSafe(fileName, true);
            }
        }

        private void RetainSnapshotArchiveSubparts()
        {
            // A file is selected when its creation time is earlier than this cutoff; a run at noon
            // on day 5 removes parts created before noon on day 1.
            var timeToGarbage = DateTime.UtcNow.AddDays(-4);
            // Searches every subdirectory, not just the top folder, for files matching
            // MainSnapshotFilesFilter.
            var archivePartsPaths = Directory.GetFiles(_snapshotFolderPath, Resources.MainSnapshotFilesFilter, SearchOption.AllDirectories);
            var extendedParts = archivePartsPaths.Select(( e => new FileInfo(e) ));
            var garbagesArchiveParts = new List<FileInfo>();
            foreach (var file in extendedParts)
            {
                if (file.CreationTimeUtc < timeToGarbage)
                {
                    garbagesArchiveParts.Add( file );
                }
            }
            foreach (var garbageFile in garbagesArchiveParts)
            {
                FileHelper.DeleteFileSafe( garbageFile.FullName, true );
            }
        }

        /// <summary>
        /// Applies the same orphan rule as the Teams step to membership directories, reusing the
        /// Teams grouping method because both parse the time from the directory name.
        /// </summary>
        private void RemoveMembershipDirectories()
        {
            var snapshotDates = GetSnapshotsDates();
            var directoriesAndDates = GetTeamsSnapshotDirectoriesToDelete(GetMembershipSnapshotsDirectories());
            var directoriesDatesToDelete = GetSnapshotsToDelete(directoriesAndDates.Keys, snapshotDates);

            foreach (var directoryDate in directoriesDatesToDelete)
            {
                if (!directoriesAndDates.TryGetValue(directoryDate, out var directory))
                {
                    continue;
                }
                FileHelper.DeleteDirectorySafe(directory, true, true);
            }
        }

        /// <summary>
        /// Maps each parsed time to a list of files. Files with the same time, such as those for
        /// different extensions, share a list and are deleted together.
        /// </summary>
        private static IDictionary<DateTime, List<string>> GetSnapshotsFilesAndDatesToDelete( IEnumerable<string> snapshotsFiles )
        {
            var snapshotFilesDates = new Dictionary<DateTime, List<string>>();
            foreach (var snapshotFile in snapshotsFiles)
            {
                var dateTime = GetSnapshotTimeFromFilePath( snapshotFile );
                if (snapshotFilesDates.TryGetValue(dateTime, out var list))
                {
                    list.Add( snapshotFile );
                    continue;
                }
                snapshotFilesDates.Add(dateTime, new List<string>{ snapshotFile });
            }
            return snapshotFilesDates;
        }

        private static IDictionary<DateTime, string> GetTeamsSnapshotDirectoriesToDelete( IEnumerable<string> snapshotsFiles )
        {
            var teamsSnapshotDirectoriesDates = new Dictionary<DateTime, string>();
            foreach (var snapshotFile in snapshotsFiles)
            {
                var dateTime = GetSnapshotTimeFromDirectoryPath( snapshotFile );
                // Only the first directory for each parsed time is recorded, so a second directory
                // with the same time is not considered in this run.
                if (teamsSnapshotDirectoriesDates.ContainsKey(dateTime))
                {
                    continue;
                }
                teamsSnapshotDirectoriesDates.Add( dateTime, snapshotFile );
            }
            return teamsSnapshotDirectoriesDates;
        }

        private static DateTime GetSnapshotTimeFromFilePath(string snapshotFile)
        {
            // The extension is dropped before parsing, so it plays no part in the parsed time.
            var nameWithoutExtension = Path.GetFileNameWithoutExtension( snapshotFile );
            var dateTime = GetSnapshotTimeFromPathPart( nameWithoutExtension );
            return dateTime;
        }

        private static DateTime GetSnapshotTimeFromDirectoryPath(string snapshotFile)
        {
            // Only the last path segment, the directory's own name, is parsed.
            var dateTime = GetSnapshotTimeFromPathPart( new DirectoryInfo(snapshotFile).Name );
            return dateTime;
        }

        private static DateTime GetSnapshotTimeFromPathPart( string pathPart )
        {
            // The first six '_' parts are read as year, month, day, hour, minute and second, and
            // any further parts are ignored. Fewer than six parts gives DateTime.MinValue.
            var splitted = pathPart.Split(new char[]{'_'});
            if (splitted.Length < 6)
            {
                return DateTime.MinValue;
            }
            // A part that fails to parse becomes 0. A zero year, month or day makes the DateTime
            // constructor throw ArgumentOutOfRangeException, which ends the current step through
            // RetainSafe.
            int.TryParse(splitted[0], out var year);
            int.TryParse(splitted[1], out var month);
            int.TryParse(splitted[2], out var day);
            int.TryParse(splitted[3], out var hour);
            int.TryParse(splitted[4], out var minute);
            int.TryParse(splitted[5], out var second);
            // The result is marked UTC; Kind has no effect on the equality test in
            // GetSnapshotsToDelete.
            return DateTime.SpecifyKind(new DateTime(year, month, day, hour, minute, second), DateTimeKind.Utc);
        }

        private IEnumerable<string> GetSnapshotMainFiles()
        {
            var result = new List<string>();
            // Creates one repository manager per snapshot map extension and concatenates the
            // results, so the list holds main files of every extension.
            foreach (var pattern in AzureAdSnapshotCollector.SnapshotMapsExtensions)
            {
                var extensionManager = new DateTimeFileRepositoryManager(_snapshotFolderPath, pattern);
                result.AddRange(extensionManager.GetFiles());
            }
            return result;
        }

        private IEnumerable<string> GetMembershipSnapshotsDirectories()
        {
            var result = new List<string>();
            // Considers only immediate subdirectories matching DataFilesPattern, and of those only
            // paths ending with the membership extension.
            var directoryPaths = Directory.GetDirectories(_snapshotFolderPath, Resources.DataFilesPattern, SearchOption.TopDirectoryOnly);
            foreach(var directoryPath in directoryPaths)
            {
                if (directoryPath.EndsWith(Constants.Collector.TeamsMembershipPathExtension))
                {
                    result.Add(directoryPath);
                }
            }
            return result;
        }

        private IEnumerable<string> GetTeamsSnapshotsDirectories()
        {
            var result = new List<string>();
            var directoryPaths = Directory.GetDirectories(_snapshotFolderPath, Resources.DataFilesPattern, SearchOption.TopDirectoryOnly);
            foreach( var directoryPath in directoryPaths )
            {
                if (directoryPath.EndsWith(Constants.Collector.TeamsSnapshotPathExtension))
                {
                    result.Add(directoryPath);
                }
            }
            return result;
        }

        private IEnumerable<DateTime> GetSnapshotsDates()
        {
            var snapshots = GetAllSnapshots();
            // ToList materialises the times once, because GetSnapshotsToDelete walks this sequence
            // once for each candidate date.
            return snapshots.Select( s => s.TimeOfSnapshot ).ToList();
        }

        private IEnumerable<SnapshotInformation> GetAllSnapshots()
        {
            var snapshotInformationManagerFactory = new SnapshotInformationManagerFactory();
            var allSnapshots = snapshotInformationManagerFactory.GetManager(_snapshotFolderPath).Snapshots;
            return allSnapshots;
        }

        /// <summary>
        /// Returns the candidate dates that equal no snapshot date. The Where is lazy, so the
        /// filter runs while the caller enumerates. Each candidate scans all snapshot dates: 5
        /// candidates against 100 snapshots make up to 500 comparisons.
        /// </summary>
        private static IEnumerable<DateTime> GetSnapshotsToDelete(IEnumerable<DateTime> dates, IEnumerable<DateTime> snapshotsDates)
        {
            return dates.Where(e =>
            {
                var isSnapshotNotExist = true;
                foreach (var date in snapshotsDates)
                {
                    if (date != e)
                    {
                        continue;
                    }
                    isSnapshotNotExist = false;
                    break;
                }
                return isSnapshotNotExist;
            });
        }
    }
}
