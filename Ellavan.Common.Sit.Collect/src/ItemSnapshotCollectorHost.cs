/*
 * Manages one item's snapshots on local disk, under a folder named by the item id. Collect runs an
 * ICollector inside a timestamped temporary folder and promotes its output file to a permanent
 * snapshot named by that timestamp. Output from a failed run is kept under a fail prefix, and a
 * cancelled run is removed. Clean trims old temporary and failed leftovers by the timestamp in
 * their names, while GetAvailableSnapshot and RemoveSnapshot list and delete the promoted snapshot
 * files. Every method rebuilds the root path from the injected services, so no state is carried
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect.Collector;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Time;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Collect
{

    public class ItemSnapshotCollectorHost : IItemSnapshotCollector
    {
        #region Fields (private)

        /// <summary>
        /// The two prefixes differ at their fifth character, so a StartsWith check on "[Tmp]_"
        /// never matches a "[TmpFail]_" name and each group is cleaned on its own.
        /// </summary>
        private const string tmpSuccessSnapshotDirectoryPrefix = "[Tmp]_";
        private const string tmpFailSnapshotDirectoryPrefix = "[TmpFail]_";

        private readonly ITracer _tracer;
        private readonly ItemKey _itemKey;
        private readonly ICollector _collector;
        private readonly IFileOperators _fileOperators;
        private readonly IProvider<string> _localStoragePathProvider;
        private readonly IDateTime _dateTime;

        #endregion Fields (private)

        #region Construction (public)

        /// <exception cref="ArgumentNullException"><paramref name = "tracer" /> is <see langword = "null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name = "itemKey" /> is <see langword = "null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name = "collector" /> is <see langword = "null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name = "fileOperators" /> is <see langword = "null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name = "localStoragePathProvider" /> is <see langword = "null" />.</exception>
        public ItemSnapshotCollectorHost(ITracer tracer, ItemKey itemKey, ICollector collector, IFileOperators fileOperators, IProvider<string> localStoragePathProvider, IDateTime dateTime = null)
        {
            _tracer = Throw.IfNullElseReturn(tracer, nameof(tracer));
            _itemKey = Throw.IfNullElseReturn(itemKey, nameof(itemKey));
            _collector = Throw.IfNullElseReturn(collector, nameof(collector));
            _fileOperators = Throw.IfNullElseReturn(fileOperators, nameof(fileOperators));
            _localStoragePathProvider = Throw.IfNullElseReturn(localStoragePathProvider, nameof(localStoragePathProvider));
            // Without a supplied clock the system clock is used; timestamps are always read in
            // UTC.
            _dateTime = dateTime ?? SystemDateTime.Instance;
        }

        #endregion Construction (public)

        #region Methods (public)

        /// <exception cref="OperationCanceledException">Collect is cancelled.</exception>
        /// <exception cref="Exception">Collect is faulted.</exception>
        public void Collect(object collectConfiguration, ICollectLog log, ICancellationToken cancellationToken)
        {
            // The per-item root must exist before any temporary path inside it is created.
            var rootPath = GetRootPath();
            if(!_fileOperators.Directory.Exists(rootPath))
            {
                _fileOperators.Directory.CreateDirectory(rootPath);
            }

            // One UTC timestamp names every path of this run, so the temporary folder, its fail
            // name and the final snapshot all share the same stamp.
            var dateTimeName = SessionHelper.ConvertDateTimeToName(_dateTime.UtcNow);

            var temporaryPath =  _fileOperators.Path.Combine(rootPath, $"[Tmp]_{dateTimeName}");
            var temporaryFailPath = _fileOperators.Path.Combine(rootPath, $"[TmpFail]_{dateTimeName}");
            // The output that gets promoted is a file next to the temporary folder, named like the
            // folder plus the snapshot extension; the folder itself is scratch space.
            var temporaryPathWithExtension = temporaryPath + Extensions.SnapshotFileExtension;
            var temporaryFailPathWithExtension = temporaryFailPath + Extensions.SnapshotFileExtension;
            // The promoted snapshot has no prefix and no extension, which is the form
            // GetAvailableSnapshot and RemoveSnapshot look for.
            var persistentDateTimePath = _fileOperators.Path.Combine(rootPath, dateTimeName);

            // A leftover folder from an earlier run with the same timestamp is wiped, so the
            // collector starts from an empty directory.
            if(_fileOperators.Directory.Exists(temporaryPath))
            {
                _fileOperators.Directory.Delete(temporaryPath, true);
            }

            _fileOperators.Directory.CreateDirectory(temporaryPath);

            try
            {
                _collector.ExecuteCollect(collectConfiguration, _itemKey, temporaryPath, log, cancellationToken);
                // A cancel that arrives after the collector returns still stops the run before the
                // output is promoted.
                cancellationToken.ThrowIfCancellationRequested();
                // Renames the output to the bare timestamp; an exception here goes through the
                // same catches as one thrown by the collector.
                _fileOperators.File.Move(temporaryPathWithExtension, persistentDateTimePath);
            }
            catch(OperationCanceledException)
            {
                // A cancelled run leaves nothing behind; cleanup errors are sent to the tracer and
                // swallowed, so the caller still sees the original cancellation.
                Execute.NoThrow((Action)(() => _fileOperators.File.DeleteIfExists(temporaryPathWithExtension)), _tracer);
                Execute.NoThrow((Action)(() => _fileOperators.Directory.DeleteIfExists(temporaryPath, true)), _tracer);
                throw;
            }
            catch(Exception)
            {
                // Failed output is kept by renaming both file and folder to the [TmpFail]_ form,
                // where Clean later keeps only the newest ones; a failed rename is traced and the
                // original exception is rethrown.
                Execute.NoThrow((Action)(() => _fileOperators.File.MoveIfExists(temporaryPathWithExtension, temporaryFailPathWithExtension)), _tracer);
                Execute.NoThrow((Action)(() => _fileOperators.Directory.MoveIfExists(temporaryPath, temporaryFailPath)), _tracer);
                throw;
            }

            // On success only the scratch folder is removed; a failure here is traced and does not
            // undo the promoted snapshot.
            Execute.NoThrow((Action)(() => _fileOperators.Directory.DeleteIfExists(temporaryPath, true)), _tracer);
        }

        public void Clean(CleanSnapshotCollectorConfiguration cleanConfiguration)
        {
            var rootPath = GetRootPath();
            if(!_fileOperators.Directory.Exists(rootPath))
            {
                return;
            }

            // Failed files keep the KeepFailSnapshotCount newest; success-prefixed files use the
            // same count but never fewer than one, so a count of 0 deletes every [TmpFail]_ file
            // yet keeps the newest [Tmp]_ file.
            CleanFiles(tmpFailSnapshotDirectoryPrefix, cleanConfiguration.KeepFailSnapshotCount, rootPath);
            CleanFiles(tmpSuccessSnapshotDirectoryPrefix, Math.Max(cleanConfiguration.KeepFailSnapshotCount, 1), rootPath);

            // Folders follow the same rule with KeepFailDirectoryCount; for example, 3 keeps the
            // three newest folders of each prefix.
            CleanDirectories(tmpFailSnapshotDirectoryPrefix, cleanConfiguration.KeepFailDirectoryCount, rootPath);
            CleanDirectories(tmpSuccessSnapshotDirectoryPrefix, Math.Max(cleanConfiguration.KeepFailDirectoryCount, 1), rootPath);
        }

        /// <summary>
        /// Deletes all but the keepCount newest files in rootPath whose names start with startName,
        /// ranked by the timestamp parsed right after the prefix; files whose stamp does not parse
        /// are left alone.
        /// </summary>
        private void CleanFiles(string startName, int keepCount, string rootPath)
        {
            var files = _fileOperators.Directory.GetFiles(rootPath)
                                    .Where(x => _fileOperators.Path.GetFileName(x).StartsWith(startName));

            var dictionary = new Dictionary<DateTime, string>();
            foreach(var file in files)
            {
                // Only DateTimeLength characters after the prefix are parsed, so an extension or
                // other suffix is ignored. A name shorter than the prefix plus that length makes
                // Substring throw, and two names with the same stamp make Add throw.
                if(SessionHelper.TryConvertToDateTime(_fileOperators.Path.GetFileName(file).Substring(startName.Length, SessionHelper.DateTimeLength), out var dateTime))
                {
                    dictionary.Add(dateTime, file);
                }
            }

            // Sorts newest first, then Skip keeps the keepCount most recent: with 5 matches and
            // keepCount 2, the 3 oldest are deleted, and a zero or negative count deletes them
            // all.
            var deleteFileNames = dictionary.OrderByDescending(x => x.Key)
                                            .Skip(keepCount)
                                            .Select(x => x.Value);
            foreach(var deleteFileName in deleteFileNames)
            {
                // Each delete is isolated, so one file that cannot be deleted is traced and the
                // rest are still removed.
                Execute.NoThrow((Action)(() => _fileOperators.File.Delete(deleteFileName)), _tracer);
            }
        }

        /// <summary>
        /// Same selection as CleanFiles, but for subfolders, which are deleted recursively with
        /// their contents.
        /// </summary>
        private void CleanDirectories(string startName, int keepCount, string rootPath)
        {
            var directories = _fileOperators.Directory.GetDirectories(rootPath)
                                          .Where(x => _fileOperators.Path.GetFileName(x).StartsWith(startName));

            var dictionary = new Dictionary<DateTime, string>();
            foreach(var directory in directories)
            {
                if(SessionHelper.TryConvertToDateTime(_fileOperators.Path.GetFileName(directory).Substring(startName.Length, SessionHelper.DateTimeLength), out var dateTime))
                {
                    dictionary.Add(dateTime, directory);
                }
            }

            var deleteDirectoryNames = dictionary.OrderByDescending(x => x.Key)
                                                 .Skip(keepCount)
                                                 .Select(x => x.Value);
            foreach(var deleteDirectoryName in deleteDirectoryNames)
            {
                Execute.NoThrow((Action)(() => _fileOperators.Directory.Delete(deleteDirectoryName, true)), _tracer);
            }
        }

        /// <summary>
        /// Lists promoted snapshots: only files directly in the root whose full file name
        /// TryConvertToDateTime accepts, each wrapped in a path-based holder with no locking;
        /// folders are not listed, and a missing root yields an empty result.
        /// </summary>
        public IReadOnlyDictionary<DateTime, ISnapshotHolder> GetAvailableSnapshot()
        {
            var rootPath = GetRootPath();
            if(!_fileOperators.Directory.Exists(rootPath))
            {
                return new Dictionary<DateTime, ISnapshotHolder>();
            }

            var dictionary = new Dictionary<DateTime, string>();
            foreach(var file in _fileOperators.Directory.GetFiles(rootPath))
            {
                if(SessionHelper.TryConvertToDateTime(_fileOperators.Path.GetFileName(file), out DateTime dateTime))
                {
                    dictionary.Add(dateTime, file);
                }
            }

            return dictionary.ToDictionary(x => x.Key, x => (ISnapshotHolder)new PathSnapshotHolder(x.Value, _fileOperators, new NoLockPolicy<string>()));
        }

        /// <summary>
        /// Rebuilds the bare timestamp name from the key and deletes that file; a missing root or
        /// file is a silent no-op, and the delete is not wrapped in NoThrow as it is in Clean.
        /// </summary>
        public void RemoveSnapshot(DateTime snapshotKey)
        {
            var rootPath = GetRootPath();
            if(!_fileOperators.Directory.Exists(rootPath))
            {
                return;
            }

            var filePath = _fileOperators.Path.Combine(rootPath, SessionHelper.ConvertDateTimeToName(snapshotKey));
            if(_fileOperators.File.Exists(filePath))
            {
                _fileOperators.File.Delete(filePath);
            }
        }

        #endregion Methods (public)

        #region Methods (private)

        private string GetRootPath()
        {
            // The provider is queried on every call, so each operation uses the storage path
            // current at that moment; the item id becomes the subfolder name.
            return _fileOperators.Path.Combine(_localStoragePathProvider.Get(), $"{_itemKey.Id}");
        }

        #endregion Methods (private)
    }

}
