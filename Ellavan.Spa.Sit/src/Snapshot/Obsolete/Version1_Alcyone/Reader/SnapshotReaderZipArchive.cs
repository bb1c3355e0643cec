/*
 * Reads snapshot data out of a zip archive at the farm folder path, opening the archive lazily on
 * the first stream request unless one was passed in. Common and site collection readers get their
 * paths from the path resolver and share one context policy, which turns a path into a
 * StreamReader through CreateContext. Opening and closing the archive are guarded by the lock
 * policy, and after Dispose the reader-creating methods throw ObjectDisposedException.
 */
using System;
using System.IO;
using Common.Logging;
using Ellavan.Common.Compression;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Sit.Snapshot.PathResolver;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
	internal partial class SnapshotReaderZipArchive : ISnapshotReader
	{
		private readonly ILog _logger = LogManager.GetCurrentClassLogger();

		private readonly string _farmFolder;

		private readonly IPathResolver _pathResolver;

		private readonly ILockPolicy _lockPolicy;

		private readonly IContextCreationPolicy<StreamReader, string> _contextCreationPolicy;

		private bool _isDisposed;

		private ZipArchiveFile2 _zipArchiveFile;

		#region Constructor

		public SnapshotReaderZipArchive(string farmFolder, IPathResolver pathResolver, ILockPolicy lockPolicy, ZipArchiveFile2 zipArchiveFile)
			: this()
		{
			_farmFolder = Throw.IfNullOrEmptyElseReturn(farmFolder, nameof (farmFolder));
			_pathResolver = Throw.IfNullElseReturn(pathResolver, nameof (pathResolver));
			_lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof (lockPolicy));
			// May be null; the archive is then created on first use through the ZipArchiveFile
			// property.
			_zipArchiveFile = zipArchiveFile;
		}

		private SnapshotReaderZipArchive()
		{
			// The policy is built around CreateContext, so every sub-reader created below opens
			// its streams through this instance's archive.
			_contextCreationPolicy = ContextCreationPolicyFactory.Create<StreamReader, string>(CreateContext);
		}

		#endregion

		#region ISnapshotReader

		public ICommonSnapshotReader GetCommonSnapshotReader()
		{
			FailIfDisposed();
			return new CommonSnapshotReaderZipArchive(_pathResolver.GetCommonPath(), _contextCreationPolicy);
		}

		public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
		{
			FailIfDisposed();
			return new SiteCollectionSnapshotReaderZipArchive(_pathResolver.GetSiteCollectionPath(siteCollectionId), _contextCreationPolicy);
		}

		#endregion

		#region Private method

		private StreamReader CreateContext(string path)
		{
			_logger.DebugFormat("Create reader. File: `{0}`; Path: `{1}`", _farmFolder, path);
			
			var stream = ZipArchiveFile.GetInputStream(path);
			// A missing entry yields an empty stream instead of null, so callers read no data
			// rather than fail.
			if (stream == null)
			{
				stream = new StreamEmpty();
			}

			// Stream errors are handed to ReturnInvalidOperationException, which rewraps them with
			// the farm folder in the message.
			return new StreamReader(new StreamExceptionDecorator(stream, ReturnInvalidOperationException));
		}
		
		private ZipArchiveFile2 ZipArchiveFile
		{
			get { return _zipArchiveFile ?? (_zipArchiveFile = CreateZipArchiveFile()); }
		}

		private ZipArchiveFile2 CreateZipArchiveFile()
		{
			using (new AutoLock(_lockPolicy))
			{
				// Checked again under the lock, and the getter stores whatever archive is
				// returned.
				return _zipArchiveFile ?? (new ZipArchiveFile2(_farmFolder));
			}
		}

		private void DisposeZipArchiveFile()
		{
			using (new AutoLock(_lockPolicy))
			{
				// Dispose sets the flag only after this method returns, so the first call closes
				// the archive and any later call does nothing.
				if (_isDisposed)
				{
					return;
				}

				_zipArchiveFile?.Dispose();
				_zipArchiveFile = null;
			}
		}

		/// <summary>
		/// Lost from the file; written from DisposeZipArchiveFile: the archive is closed and the reader
		/// refuses further reads.
		/// </summary>
		public void Dispose()
		{
			DisposeZipArchiveFile();
			_isDisposed = true;
		}

		private void FailIfDisposed()
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(null);
			}
		}

		private Exception ReturnInvalidOperationException(Exception ex)
		{
			return new InvalidOperationException("The snapshot storage. File: `" + _farmFolder + "`. " + ex.Message, ex);
		}

		#endregion
	}
}
