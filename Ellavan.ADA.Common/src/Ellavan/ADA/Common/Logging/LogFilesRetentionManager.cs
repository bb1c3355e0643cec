/*
 * Renames one log file aside under a timestamped name, then deletes timestamped copies older than
 * a day count, all within one directory. PerformRetention runs the two steps in that order. When
 * backupByTime is set, rotation happens at most once a day, decided by the newest timestamp parsed
 * from the existing copies. Failures in either step are traced, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Logging
{
	public class LogFilesRetentionManager : IRetentionPolicyByDays
	{
		#region local variables

		private readonly string directory;
		private readonly string searchPattern;
		private readonly string fileToBackup;
		private readonly bool backupByTime;
		/// <summary>
		/// Shared by the once-a-day check and the cleanup, so both read timestamps from file names
		/// the same way.
		/// </summary>
		private static readonly RetentionDateTimeParser DateTimeParser = ADSnaps_Shared_functions.TryParseSnapshotDateTime;

		#endregion
		public LogFilesRetentionManager(string directory, string fileToBackup, string searchPattern, bool backupByTime = false)
		{
			this.directory = directory;
			this.fileToBackup = fileToBackup;
			this.searchPattern = searchPattern;
			this.backupByTime = backupByTime;
		}

		public void PerformRetention(int days)
		{
			Trace.TraceInformation("LogFilesRetentionManager started. Directory: {0}, SearchPattern: {1}, BackupByTime: {2}, Days: {3}", directory, fileToBackup, searchPattern, backupByTime, days);

			// Without a directory or a pattern, neither backup nor cleanup runs.
			if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(searchPattern))
			{
				return;
			}
			BackupFile(fileToBackup);
			PerformRetentionCleanup(directory, searchPattern, days);
		}

		private void BackupFile(string fileToBackup)
		{
			var logFile = Path.Combine(directory, fileToBackup);

			if (!File.Exists(logFile))
			{
				return;
			}
			try
			{
				if (!NeedToMakeBackup())
				{
					return;
				}
				// The copy name is the base name, then _T, then a stamp from the current UTC time,
				// then the original extension, e.g. app.log becomes app_T<stamp>.log.
				var newFile = Path.Combine(directory, Path.GetFileNameWithoutExtension(fileToBackup) + "_T" + AD_Utils.ConstructFileName(DateTime.Now.ToUniversalTime()) + Path.GetExtension(fileToBackup));
				File.Move(logFile, newFile);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to backup InTimeLog file before performing cleanup.\n" + ex);
			}
		}

		private bool NeedToMakeBackup()
		{
			if (!backupByTime)
			{
				Trace.TraceInformation("LogFilesRetentionManager will backup because BackupByTime is {0}", backupByTime);
				return true;
			}

			// Every file matching the pattern is considered, and names whose timestamp cannot be
			// parsed are skipped in the loop.
			var files = Directory.GetFiles(directory, searchPattern);
			if (!CollectionHelpers.HasElements(files))
			{
				Trace.TraceInformation("LogFilesRetentionManager will backup due to no backups available");
				return true;
			}
			// If no name parses, this stays at MinValue and the comparison below chooses to back
			// up.
			var lastBackupTime = DateTime.MinValue;
			foreach (var file in files)
			{
				if (DateTimeParser(file, out var timeStamp) && timeStamp > lastBackupTime)
				{
					lastBackupTime = timeStamp;
				}
			}

			var now = DateTime.Now.ToUniversalTime();
			// If the newest copy is stamped 10:00 and it is now 09:30 the next day, only 23.5
			// hours have passed, so there is no backup; at 10:01 a full day has passed and the
			// file is renamed.
			if (now > lastBackupTime + TimeSpan.FromDays(1))
			{
				Trace.TraceInformation("LogFilesRetentionManager will backup due to : '({0}) > ({1} + 1 day)'", now, lastBackupTime);
				return true;
			}

			Trace.TraceInformation("LogFilesRetentionManager will not backup due to : '{0} <= {1} + 1 day'", now, lastBackupTime);
			return false;
		}

		private static void PerformRetentionCleanup(string retentionBase, string searchPattern, int days)
		{
			Trace.TraceInformation("LogRetention performing cleanup of retention data. Directory: '{0}', Days: '{1}'", retentionBase, days);
			try
			{
				RetentionHelper retention = new RetentionHelper();
				// DeleteFileSafe is the delete action here, whereas LegacyLoggerManager passes
				// File.Delete.
				retention.PerformFileRetention(retentionBase, searchPattern, days, 
					DateTimeParser, Ellavan.Common.Services.IO.FileHelper.DeleteFileSafe);
			}
			catch (Exception ex)
			{
				Trace.TraceError("LogRetention got unhandled exception while fulfilling retention policy for directory:\n" + ex);
			}
			Trace.TraceInformation("LogRetention finished cleanup of retention data. Directory: '{0}', Days: '{1}'", retentionBase, days);
		}
	}
}
