/*
 * Maps one base folder to container sessions kept in three sibling folders, Category, Compliance
 * and Distribution, each holding one subfolder per container key id. Items scans those folders for
 * subfolders whose names convert to a ContainerKey. Each key found there, and each key passed to
 * Create or Delete, goes through GetContainerSessions. That method builds a new
 * CategorizedFolderContainerSessionsExtended from the key's three folder paths plus the shared
 * lock policy, creation policies and file operators. Nothing is cached, so every call works from
 * what is on disk at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.PersistentDictionary;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended.Decorator;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended.Decorator;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions.Extended
{
    public class CategorizedCollectorSessionsExtended : ICollectorSessionsExtended
    {
        private readonly string _basePath;
        private readonly IFileOperators _fileOperators;

        private readonly ICreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>>
            _historicalSessionPersistentDictionaryCreationPolicy;

        private readonly ILockPolicy<string> _lockPolicy;

        private readonly ICreationPolicy<string, IPersistentDictionary<ZeroSessionSnapshotKey, int>>
            _zeroSessionPersistentDictionaryCreationPolicy;

        public CategorizedCollectorSessionsExtended(string basePath, IFileOperators fileOperators,
            ILockPolicy<string> lockPolicy,
            ICreationPolicy<string, IPersistentDictionary<ZeroSessionSnapshotKey, int>>
                zeroSessionPersistentDictionaryCreationPolicy,
            ICreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>>
                historicalSessionPersistentDictionaryCreationPolicy)
        {
            // basePath goes through Throw.IfNullOrEmptyElseReturn before it is stored, and every
            // folder path below is combined from it.
            _basePath = Throw.IfNullOrEmptyElseReturn(basePath, nameof(basePath));
            _fileOperators = fileOperators ?? throw new ArgumentNullException(nameof(fileOperators));
            _lockPolicy = lockPolicy;
            _zeroSessionPersistentDictionaryCreationPolicy = zeroSessionPersistentDictionaryCreationPolicy;
            _historicalSessionPersistentDictionaryCreationPolicy = historicalSessionPersistentDictionaryCreationPolicy;
        }

        /// <summary>
        /// Each read rescans the disk and returns a new dictionary, so adding to or removing from
        /// it changes no folder; Create and Delete are the members for that.
        /// </summary>
        public IDictionary<ContainerKey, IContainerSessionsExtended> Items
        {
            get
            {
                // A key found in more than one of the three folders appears once, since Union
                // drops keys that ContainerKey equality treats as the same; this keeps
                // ToDictionary from meeting a duplicate key.
                return EnumerateKeys(GetCategoryFolderName())
                       .Union(EnumerateKeys(GetComplianceFolderName())).Union(EnumerateKeys(GetDistributionFolderName()))
                       .ToDictionary(key => key, key => (IContainerSessionsExtended)GetContainerSessions(key));
            }
        }

        /// <summary>
        /// Returns the same kind of wrapper that Items hands out; this method touches no folder
        /// itself, so any folder creation is left to the returned object.
        /// </summary>
        public IContainerSessionsExtended Create(ContainerKey key)
        {
            return GetContainerSessions(key);
        }

        public void Delete(ContainerKey key)
        {
            GetContainerSessions(key).Delete();
        }

        public void ThrowIfNotAvailable()
        {
            SessionHelper.ThrowIfPathNotAvailable(_basePath);
        }

        /// <summary>
        /// Lazy iterator: a missing folder yields no keys, and subfolders whose names do not
        /// convert to a ContainerKey are skipped rather than failing the scan.
        /// </summary>
        private IEnumerable<ContainerKey> EnumerateKeys(string folder)
        {
            if (!_fileOperators.Directory.Exists(folder))
            {
                yield break;
            }

            var directories = _fileOperators.Directory.GetDirectories(folder);
            for (var i = 0; i < directories.Length; i++)
            {
                var directoryPath = directories[i];
                if (!SessionHelper.TryConvertStringToContainerKey(_fileOperators.Path.GetFileName(directoryPath),
                        out var key))
                {
                    continue;
                }

                yield return key;
            }
        }

        private CategorizedFolderContainerSessionsExtended GetContainerSessions(ContainerKey key)
        {
            return new CategorizedFolderContainerSessionsExtended(CreateFullPathForContainerSessionsFolder(key),
                CreateFullPathForHistoricalSessionsFolder(key),
                CreateFullPathForZeroSessionsFolder(key), _lockPolicy,
                _historicalSessionPersistentDictionaryCreationPolicy,
                _zeroSessionPersistentDictionaryCreationPolicy, _fileOperators);
        }

        /// <summary>
        /// For basePath B and key.Id 7 the three paths are B, Category, 7 and B, Compliance, 7 and
        /// B, Distribution, 7, joined by _fileOperators.Path.Combine; historical sessions go under
        /// Compliance and zero sessions under Distribution.
        /// </summary>
        private string CreateFullPathForContainerSessionsFolder(ContainerKey key)
        {
            return _fileOperators.Path.Combine(GetCategoryFolderName(), key.Id.ToString());
        }

        private string CreateFullPathForHistoricalSessionsFolder(ContainerKey key)
        {
            return _fileOperators.Path.Combine(GetComplianceFolderName(), key.Id.ToString());
        }

        private string CreateFullPathForZeroSessionsFolder(ContainerKey key)
        {
            return _fileOperators.Path.Combine(GetDistributionFolderName(), key.Id.ToString());
        }

        private string GetCategoryFolderName()
        {
            return _fileOperators.Path.Combine(_basePath, "Category");
        }

        private string GetComplianceFolderName()
        {
            return _fileOperators.Path.Combine(_basePath, "Compliance");
        }

        private string GetDistributionFolderName()
        {
            return _fileOperators.Path.Combine(_basePath, "Distribution");
        }
    }
}
