using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services.ProductRoots;


namespace Ellavan.O365.AzureAd
{
	/// <summary>
	/// Gives each managed object its own folder of timestamped ".log" files under the short-term
	/// archive path.
	/// </summary>
	public class TeamsLoggingManager 
	{
		private readonly RepositoryTeamsPathManager _pathManager;
		private DumpTimeFileManager _fileManager;

		public TeamsLoggingManager(Guid managedObjectId, string shortTermArchivePath)
		{
			_pathManager = new RepositoryTeamsPathManager(shortTermArchivePath, managedObjectId);
			_fileManager = new DumpTimeFileManager(_pathManager.GetLogsPath(), "log");
		}
		
		public string CreateFilePath()
		{
			return _fileManager.CreateFilePath(DateTime.UtcNow);
		}

		/// <summary>
		/// Lazy iterator: the folder is created and files are read only when enumeration starts,
		/// and each file stays open only while its records are being yielded.
		/// </summary>
		public IEnumerable<ServiceRecord> GetServiceRecords()
		{
			var path = _pathManager.GetLogsPath();
			// Creating the folder first means a missing folder yields no records instead of
			// throwing on GetFiles.
			if (!System.IO.Directory.Exists(path))
			{
				System.IO.Directory.CreateDirectory(path);
			}

			var fileList = System.IO.Directory.GetFiles(_pathManager.GetLogsPath(), "*.log"); 

			foreach (var file in fileList)
			{
				using (var reader = new ServiceLogger(file, false))
				{
					foreach (var record in reader.GetRecords())
					{
						yield return record;
					}
				}
			}
		}

		public string GetServiceLogPath()
		{
			return _pathManager.GetLogsPath();
		}
	}
}
