using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Snapshot;

/// <summary>
/// Provides the actual snapshot storage.
/// </summary>
internal sealed class RealTimeStorageProvider
{
	private readonly string _dataDirectory;
	private readonly DateTimeFileRepositoryManager _storageManager;

	public RealTimeStorageProvider(string dataDirectory)
	{
		_dataDirectory = dataDirectory;
		FileHelper.CreateDirectoryIfNotExists(_dataDirectory);
		_storageManager = new DateTimeFileRepositoryManager(dataDirectory, ".snapshot");
	}

	/// <summary>
	/// Returns the storage of the latest snapshot file, or of a new one when there is none.
	/// </summary>
	public RealTimeDBStorage LoadLatestStorage()
	{
		var lastSnapshot = GetSnapshots().LastOrDefault();

		var name = lastSnapshot == null ? _storageManager.CreateFilePath(DateTime.Now) : lastSnapshot.Name;

		var snapshotDataStorage = new RealTimeDBStorage(name);

		// The same message is logged when an existing snapshot is reopened.
		Trace.TraceInformation($@"Created new '{name}' snapshot file.");

		return snapshotDataStorage;
	}

	/// <summary>
	/// Snapshots are read from the snapshot files of the data directory each time this is called.
	/// </summary>
	public IEnumerable<SnapshotInformation> GetSnapshots()
	{
		return new SnapshotInformationManager(_storageManager).Snapshots;
	}
}
