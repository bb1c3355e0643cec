/*
 * Chooses the SQLite file for real-time storage from a directory of snapshot files handled by a
 * DateTimeFileRepositoryManager with base name Real_time.sqlite3. CreateRealTimeStorage reuses the
 * last entry of the snapshot list. When the list is empty it builds a new path from the current
 * local time, then opens a RealTimeDBStorage on the chosen file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class RealTimeDBStorageFactory
	{
		private readonly string _dirPath;
		private readonly DateTimeFileRepositoryManager _dumpFileRepositoryManager;

		public RealTimeDBStorageFactory(string dirPath)
		{
			_dirPath = dirPath;
			// Created up front so the snapshot listing and any new file path have a directory to
			// use.
			FileHelper.CreateDirectoryIfNotExists(_dirPath);
			_dumpFileRepositoryManager = new DateTimeFileRepositoryManager(dirPath, "Real_time.sqlite3");
		}
	
		public RealTimeDBStorage CreateRealTimeStorage()
		{
			var dumps = GetRealTimeDumps();
			var fileName = dumps.LastOrDefault();

			var dumpFilePath = fileName == null ? _dumpFileRepositoryManager.CreateFilePath(DateTime.Now) : fileName.Name;

			var storage = new RealTimeDBStorage(dumpFilePath);
			Trace.TraceInformation($"Using real-time S i t db {dumpFilePath} .");
			return storage;
		}

		public IEnumerable<SnapshotInformation> GetRealTimeDumps()
		{
			var snapshotProvider = new SnapshotInformationManager(_dumpFileRepositoryManager);
			var dumps = snapshotProvider.Snapshots;
			return dumps;
		}
	}
}
