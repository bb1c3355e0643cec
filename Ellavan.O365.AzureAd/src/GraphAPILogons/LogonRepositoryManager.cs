using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
	/// <summary>
	/// Provides file storage for logon information.
	/// </summary>
	public class LogonRepositoryManager
	{
		public const string CollectorTempFileExtension = "tmp";
		public const string VerifierTempFileExtension = "vtmp";

		private readonly string _repository;

		public LogonRepositoryManager(string repository)
		{
			_repository = repository;
		}
		/// <summary>
		/// Deletes temporary files from the repository.
		/// </summary>
		public void DeleteTempFiles(string tempFileExtension)
		{
			FileHelper.DeleteFilesSafe(_repository, "*" + tempFileExtension);
		}

		/// <summary>
		/// Gets available log files.
		/// </summary>
		internal List<LogonFile> GetFiles()
		{
			var files = new List<LogonFile>();
			if (Directory.Exists(_repository))
			{
				// The pattern matches on the extension text only, so any name ending in that text
				// is listed and then filtered by TryParse.
				var filePaths = Directory.GetFiles(_repository, "*" + LogonFile.LogonFileExtension);
				foreach (var path in filePaths)
				{
					LogonFile file;
					// Files whose names do not parse into three parts are skipped silently.
					if (LogonFile.TryParse(path, out file))
					{
						files.Add(file);
					}
				}
			}
			return files;
		}

		/// <summary>
		/// Deletes files with maximum logon time on or before specified date.
		/// </summary>
		/// <param name="retentionDate">Files with maximum logon time after retentionDate will be kept.</param>
		public void DoRetention(DateTime retentionDate)
		{
			// Compared against UTC values, so the caller may pass local or UTC time.
			retentionDate = retentionDate.ToUniversalTime();
			Trace.TraceInformation("Starting retention process for logon files.");

			var files = GetFiles();
			// Files whose newest sign-in is after the retention date are kept; the remaining ones
			// are deleted.
			files.RemoveAll(item => item.MaxSignInDateTime > retentionDate);
			files.ForEach(item =>
			{
				Trace.TraceInformation("Deleting outdated log file: " + item.FileName);
				// Only the file name part is combined with the repository, since a parsed FileName
				// holds the full path.
				FileHelper.DeleteFileSafe(Path.Combine(_repository, Path.GetFileName(item.FileName)));
			});

			Trace.TraceInformation("Retention process for logon files has finished.");
		}

		/// <summary>
		/// Gets files created by Collector after set time.
		/// </summary>
		internal List<LogonFile> GetFilesCreatedAfter(DateTime creationDateTime)
		{
			creationDateTime = creationDateTime.ToUniversalTime();
			var files = GetFiles();
			// The comparison is strict, so a file created exactly at the given time is excluded.
			files.RemoveAll(item => item.CreationTime <= creationDateTime);
			return files;
		}

		/// <summary>
		/// Gets files that overlap specified time range.
		/// </summary>
		/// <param name="minLogonDateTime">Minimum time of logon entry.</param>
		/// <param name="maxLogonDateTime">Maximum time of logon entry.</param>
		internal List<LogonFile> GetFiles(DateTime minLogonDateTime, DateTime maxLogonDateTime)
		{
			minLogonDateTime = minLogonDateTime.ToUniversalTime();
			maxLogonDateTime = maxLogonDateTime.ToUniversalTime();

			var files = GetFiles();
			// Ranges only touching at an end are treated as not overlapping and are dropped.
			files.RemoveAll(item => item.MinSignInDateTime >= maxLogonDateTime || item.MaxSignInDateTime <= minLogonDateTime);
			return files;
		}

		/// <summary>
		/// Gets the latest logon time stored in the repository.
		/// </summary>
		/// <returns>Maximum sign-in time among log files. Minimum time if there are no files.</returns>
		public DateTime GetLastesLogonTime()
		{
			var files = GetFiles();
			// GetFiles never returns null, and an empty or missing repository gives
			// DateTime.MinValue.
			if (files == null || files.Count == 0)
			{
				return DateTime.MinValue;
			}
	
			return files.Max(f => f.MaxSignInDateTime);
		}
	}
}
