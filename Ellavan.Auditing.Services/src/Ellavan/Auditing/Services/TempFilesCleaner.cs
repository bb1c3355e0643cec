namespace Ellavan.Auditing.Services
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using Ellavan.Common.Services.IO;

	/// <summary> Temp files and directories cleaner. Contains services tracing information. </summary>
	public class TempFilesCleaner
	{
		/// <summary> Cleans temp files (starting with [FileHelper.TempFilePrefix]) in specified directory. </summary>
		public static void CleanTempFilesSafe(string directory, SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			// Any failure, including a missing or invalid directory, is traced and swallowed so
			// startup carries on.
			try
			{
				if (!Directory.Exists(directory))
				{
					Trace.TraceInformation("Directory [" + directory + "] does not exist. Cleaning temp files in this directory will be skipped");
					return;
				}

				CleanTempFiles(directory, searchOption);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to clean up temp files in directory [{0}] on startup. Exception: {1}", directory ?? string.Empty, ex);
			}
		}

		/// <summary> Cleans temp files (starting with [FileHelper.TempFilePrefix]) in specified directory. </summary>
		public static void CleanTempFiles(string directory, SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			// Only names starting with the temp prefix are matched, so other files in the
			// directory are left alone.
			var orphanedSnapshotFiles = Directory.GetFiles(directory, FileHelper.TempFilePrefix + "*", searchOption);

			// Each file is deleted through the helper's safe delete, so one locked file does not
			// stop the rest.
			foreach (var file in orphanedSnapshotFiles)
				FileHelper.DeleteFileSafe(file, true);
		}
	}
}
