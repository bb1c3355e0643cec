/*
 * Watches a single file and drains the list of operation keys held in storage, sending a
 * ForceOperationMessage for each key to the message handler. A drain runs when watching begins and
 * on every created, changed or renamed event for the file. Each key is removed from storage only
 * after its message is handled, so a key whose handling throws stays stored for the next drain.
 * The drain runs inside a lock from the lock policy, and failures are logged rather than thrown
 * out of the watcher's event handlers. Dispose goes through Stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.OperationService.Messaging.External
{
	public partial class FileOperationForcer : IService, IDisposable
	{
		public interface ILog
		{
			void HandleCreatedFileSystemEvent(FileSystemEventArgs args);

			void HandleChangedFileSystemEvent(FileSystemEventArgs args);

			void HandleRenamedFileSystemEvent(RenamedEventArgs args);

			void ProcessOperationKeysFailed(Exception exception);

			void ProcessOperationKeySucceeded(OperationKey operationKey);

			void ProcessOperationKeyFailed(OperationKey operationKey, Exception exception);
		}

		private readonly ILog _log;

		private readonly IPath _path;

		private readonly string _filename;

		private readonly ILockPolicy _processLockPolicy;

		private readonly IMessageHandler _messageHandler;

		private readonly IStorage<List<OperationKey>> _storage;

		private bool _isStarted;

		private FileSystemWatcher _fileSystemWatcher;

		public FileOperationForcer(
			string filename,
			ILockPolicy processLockPolicy,
			IMessageHandler messageHandler,
			IStorage<List<OperationKey>> storage,
			ILog log,
			IPath path = null)
		{
			this._filename = Throw.IfNullOrEmptyElseReturn(filename, "filename");
			this._processLockPolicy = processLockPolicy ?? throw new ArgumentNullException(nameof(processLockPolicy));
			this._messageHandler = messageHandler ?? throw new ArgumentNullException(nameof(messageHandler));
			this._storage = storage ?? throw new ArgumentNullException(nameof(storage));
			this._log = log ?? throw new ArgumentNullException(nameof(log));
			this._path = path ?? SystemPath.Instance;
		}

		#region Implementation of IDisposable

		public void Dispose()
		{
			Stop();
		}

		#endregion

		private void SubscribeOnFileSystemEvents()
		{
			// Directory and filter come from splitting _filename, so only events for that one file
			// name are raised.
			_fileSystemWatcher = new FileSystemWatcher(this._path.GetDirectoryName(this._filename), this._path.GetFileName(this._filename));
			_fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName | NotifyFilters.CreationTime;
			_fileSystemWatcher.Created += FileSystemWatcher_Created;
			_fileSystemWatcher.Changed += (sender, args) =>
			{
				this._log.HandleChangedFileSystemEvent(args);
				this.RequestProcessOperationsList();
			};
			_fileSystemWatcher.Renamed += FileSystemWatcher_Renamed;
			// Events are enabled before the initial drain, so a write during that drain still
			// causes another pass.
			_fileSystemWatcher.EnableRaisingEvents = true;

			// The initial drain picks up keys stored while nothing was watching.
			this.RequestProcessOperationsList();
		}

		private void UnsubscribeFromFileSystemEvents()
		{
			// Raising is switched off before disposal so no new handler runs; the field is then
			// cleared.
			this._fileSystemWatcher.EnableRaisingEvents = false;
			this._fileSystemWatcher.Dispose();
			this._fileSystemWatcher = null;
		}

		private void FileSystemWatcher_Created(object sender, FileSystemEventArgs args)
		{
			this._log.HandleCreatedFileSystemEvent(args);
			this.RequestProcessOperationsList();
		}

		private void FileSystemWatcher_Renamed(object sender, RenamedEventArgs args)
		{
			this._log.HandleRenamedFileSystemEvent(args);
			this.RequestProcessOperationsList();
		}

		private void RequestProcessOperationsList()
		{
			try
			{
				this.ProcessOperationsList();
			}
			catch (Exception exception)
			{
				this._log.ProcessOperationKeysFailed(exception);
			}
		}

		private void ProcessOperationsList()
		{
			List<OperationKey> keys;
			// The lock spans the load, every handle and every save, so drains under the same
			// policy cannot interleave their edits to the stored list.
			using (var lockProcess = new AutoLock(this._processLockPolicy))
			{
				keys = this._storage.Load();

				if (keys == null)
				{
					// Nothing stored means nothing to force, and nothing is saved.
					return;
				}

				// Iterates a copy because keys shrinks inside the loop. Example: stored [A,B,C]
				// where B's handler throws: A goes and [B,C] is saved, C goes and [B] is saved, so
				// B stays.
				foreach (var key in new List<OperationKey>(keys))
				{
					try
					{
						this._messageHandler.HandleMessage(new ForceOperationMessage(key));
						// List.Remove drops only the first equal key, so a duplicate stays stored
						// for the next pass.
						keys.Remove(key);
						this._storage.Save(keys);
						this._log.ProcessOperationKeySucceeded(key);
					}
					catch (Exception ex)
					{
						this._log.ProcessOperationKeyFailed(key, ex);
					}
				}
			}
		}
	}
}
