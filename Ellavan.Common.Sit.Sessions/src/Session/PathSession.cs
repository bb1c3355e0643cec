/*
 * Maps keys to numbered snapshot folders under a root path, and keeps the key-to-number map in a
 * persistent dictionary stored at the folder path for number 0. Each public operation takes the
 * lock on that index path, reloads the dictionary so it sees what other holders saved, and then
 * reads or changes it. Every change saves at once. Create reserves the lowest free positive
 * number, and Delete removes the snapshot before the map entry. Snapshot holders are built anew on
 * each call from the root path and the key's number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.PersistentDictionary;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;

namespace Ellavan.Common.Sit.Sessions.Session
{
    internal abstract class PathSession<TKey>
    {
        protected readonly string path;
        protected readonly string catalogIndexPath;
        protected readonly IFileOperators fileOperators;
        protected readonly ILockPolicy<string> lockPolicy;
        protected readonly IPersistentDictionary<TKey, int> persistentDictionary;

        public PathSession(string path, IFileOperators fileOperators, ILockPolicy<string> lockPolicy,
            ICreationPolicy<string, IPersistentDictionary<TKey, int>> persistentDictionaryCreationPolicy)
        {
            this.path = Throw.IfNullOrEmptyElseReturn(path, nameof(path));
            this.fileOperators = Throw.IfNullElseReturn(fileOperators, nameof(fileOperators));
            // This needs fileOperators to be assigned first. Number 0 is kept for the index file,
            // and getNewIndex starts at 1, so no snapshot can take that number.
            this.catalogIndexPath = getSnapshotPath(0);
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));

            // The first load runs under the same lock that every later operation takes.
            using (new AutoLock<string>(lockPolicy, catalogIndexPath))
            {
                persistentDictionary = persistentDictionaryCreationPolicy.Create(catalogIndexPath);
                persistentDictionary.Load();
            }
        }

        public IDictionary<TKey, ISnapshotHolder> Items
        {
            get
            {
                using (new AutoLock<string>(lockPolicy, catalogIndexPath))
                {
                    persistentDictionary.Load();
                    // The keys are copied to a list first. Each value is then a new holder looked
                    // up through GetIndex.
                    return GetKeys()
                        .ToList()
                        .ToDictionary(k => k, GetSnapshotHolder);
                }
            }
        }

        public ISnapshotHolder Create(TKey key)
        {
            using (new AutoLock<string>(lockPolicy, catalogIndexPath))
            {
                persistentDictionary.Load();
                // The number is picked after the reload, so it accounts for entries saved by other
                // sessions that share this path.
                var index = getNewIndex();
                AddIndex(key, index);
                return getSnapshotHolder(index);
            }
        }
        public void Delete(TKey key)
        {
            using (new AutoLock<string>(lockPolicy, catalogIndexPath))
            {
                persistentDictionary.Load();
                delete(key);
            }
        }

        internal void Delete()
        {
            using (new AutoLock<string>(lockPolicy, catalogIndexPath))
            {
                persistentDictionary.Load();
                // The keys are copied because delete removes entries from the dictionary while
                // this loop runs.
                foreach (var key in GetKeys().ToList())
                    delete(key);

                // The index file and the root folder are removed only after every entry has been
                // deleted.
                DeleteIndexFile();
                if (fileOperators.Directory.Exists(path))
                    fileOperators.Directory.Delete(path, true);
            }
        }

        protected int GetIndex(TKey key)
        {
            // This throws KeyNotFoundException when the key has no entry. The message text says
            // datetime whatever TKey is.
            if (TryGetValue(key, out var index))
                return index;

            throw new KeyNotFoundException(string.Format("Requested snapshot for datetime='{0}' could not be found.",
                key));
        }

        protected IEnumerable<int> GetIndexes()
        {
            return GetKeys()
                .ToList()
                .Select(getIndex);
        }

        /// <summary>
        /// Items, GetIndexes and the internal Delete all enumerate keys through this method, so an
        /// override changes which entries they see.
        /// </summary>
        protected virtual IEnumerable<TKey> GetKeys()
        {
            return persistentDictionary.Keys;
        }

        protected bool TryGetValue(TKey key, out int value)
        {
            return persistentDictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// The change is written to storage at once, while the caller still holds the index lock.
        /// </summary>
        protected void AddIndex(TKey key, int index)
        {
            persistentDictionary.Add(key, index);
            persistentDictionary.Save();
        }

        protected void DeleteIndex(TKey key)
        {
            persistentDictionary.Remove(key);
            persistentDictionary.Save();
        }

        protected void DeleteIndexFile()
        {
            if (fileOperators.File.Exists(catalogIndexPath))
                fileOperators.File.Delete(catalogIndexPath);
        }

        protected void DeleteSnapshot(TKey key)
        {
            getSnapshotHolder(key)
                .Delete();
        }

        /// <summary>
        /// Returns the lowest positive number not in use. For example, {1,2,4} gives 3, {2,3} gives
        /// 1 because 1 is missing, an empty set gives 1, and {1,2,3} gives 4.
        /// </summary>
        private int getNewIndex()
        {
            var nextNumber = GetIndexes()
                .Distinct()
                .OrderBy(i => i)
                .ToList();

            if (nextNumber.Count <= 0 || nextNumber[0] != 1)
                return 1;

            for (var i = 0; i < nextNumber.Count - 1; i++)
                if (nextNumber[i + 1] != nextNumber[i] + 1)
                    return nextNumber[i] + 1;

            return nextNumber.Last() + 1;
        }

        /// <summary>
        /// The snapshot goes first because finding its folder needs the map entry that DeleteIndex
        /// removes.
        /// </summary>
        private void delete(TKey key)
        {
            DeleteSnapshot(key);
            DeleteIndex(key);
        }

        private PathSnapshotHolder getSnapshotHolder(TKey key)
        {
            return getSnapshotHolder(GetIndex(key));
        }

        private PathSnapshotHolder getSnapshotHolder(int index)
        {
            var snapshotPath = getSnapshotPath(index);
            return new PathSnapshotHolder(snapshotPath, fileOperators, lockPolicy);
        }

        private string getSnapshotPath(int index)
        {
            // For example, root path "root" and number 3 give "root/3", joined by
            // fileOperators.Path.Combine.
            return fileOperators.Path.Combine(path, index.ToString());
        }

        private ISnapshotHolder GetSnapshotHolder(TKey key)
        {
            return getSnapshotHolder(key);
        }

        private int getIndex(TKey key)
        {
            return GetIndex(key);
        }
    }
}
