/*
 * Writes a snapshot into one compressed zip archive in the given directory, creating the directory
 * if needed. The server writer and every per-database writer share that archive, and Dispose
 * closes it, so no writer should be used afterward.
 */
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Sit.Snapshot.Writer;

internal sealed class SnapshotArchiveWriter : ArchiveWriterBase, IDisposable
{
	private readonly string _directory;
	private readonly IServerWriter _serverWriter;
	private readonly ZipArchiveStream _archive;
	private readonly CancellationToken _cancellationToken;
	private readonly Dictionary<int, IDatabaseWriter> _databaseWriters = new Dictionary<int, IDatabaseWriter>();
	private readonly object _lock = new object();

	public SnapshotArchiveWriter(string directory, CancellationToken cancellationToken)
	{
		if (!Directory.Exists(directory))
			Directory.CreateDirectory(directory);

		_directory = directory;
		// The archive file name is the directory string followed by a fixed fragment, with no
		// separator added here.
		_archive = new ZipArchiveStream(directory + FormatStrings.Get(1048354952), CompressionMode.Compress, true);
		_cancellationToken = cancellationToken;
		_serverWriter = new ServerWriter(_archive, directory, cancellationToken);
	}

	public void Dispose()
	{
		_archive?.Dispose();
	}

	public IDatabaseWriter GetDatabaseWriter(int databaseId)
	{
		lock (_lock)
		{
			// Writers are created lazily, one per database id, under the lock, so concurrent
			// callers asking for the same id get the same instance.
			if (!_databaseWriters.ContainsKey(databaseId))
				_databaseWriters.Add(databaseId, new ArchiveDatabaseWriter(_archive, _directory, databaseId, _cancellationToken));

			return _databaseWriters[databaseId];
		}
	}

	public IServerWriter ServerWriter()
	{
		return _serverWriter;
	}
}
