/*
 * Wires up the auditing defaults. Factory methods connect dump readers and writers to a
 * "dump"-extension time file manager for one directory. A repository mapper keeps
 * scope-to-identifier entries in a settings file that is shared under a global named mutex. Two
 * classes supply temp file names, and one class pairs a dump path with its time. The mapper loads
 * the file lazily on the first read of Map and answers lookups from memory. On a miss or a change
 * it takes the mutex, reloads the file, searches again and then saves the whole map.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.IO;
using System.Linq;
using System.IO;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Services
{
    public class DefaultDumpsStorageFactory<T>
    {
        /// <summary>
        /// The provider gets its own DumpTimeFileManager for the same directory with the same
        /// "dump" extension that CreateDumpsWriter uses, so reader and writer share one naming
        /// scheme; from and to are passed through unchanged.
        /// </summary>
        public static IDumpsFileInfoProvider GetDumpsFileInfoProvider(string directory, DateTime from, DateTime to)
        {
            return new DumpsFileInfoProvider(directory, new DumpTimeFileManager(directory, "dump"), from, to);
        }

        public static DumpsReader<T> CreateDumpsReader(string directory, ISerializer<T> serializer, DateTime from, DateTime to)
        {
            return new DumpsReader<T>(serializer, GetDumpsFileInfoProvider(directory, from, to));
        }

        public static DumpsWriter<T> CreateDumpsWriter(string directory, ISerializer<T> serializer)
        {
            return new DumpsWriter<T>(serializer, new DumpTimeFileManager(directory, "dump"));
        }
    }

    public class DefaultRepositoryMapper : RepositoryMapper
    {
        private readonly RepositoryIdGenerator _generator;
        private readonly SettingsFileBackupStorage<RepositoryMap> _repositoryMapStorage = new SettingsFileBackupStorage<RepositoryMap>();
        /// <summary>
        /// Null until the first read of Map; after that it holds the in-memory copy that every
        /// lookup searches and every save writes.
        /// </summary>
        private RepositoryMap _map;
        private readonly string _mapConfigPath;

        public DefaultRepositoryMapper(string mapConfigPath, RepositoryIdGenerator generator = null)
        {
            _mapConfigPath = mapConfigPath;
            _generator = generator ?? new RepositoryIdGenerator();
        }

        protected RepositoryMap Map
        {
            get
            {
                // _map is assigned before MergeMapAction runs because MergeMapAction itself reads
                // Map; the assignment makes that read return the new map instead of entering this
                // branch again.
                if (_map != null)
                    return _map;

                _map = new RepositoryMap();

                SynchronizationHelper.SynchronousRun(MergeMapAction,
                    SynchronizationHelper.CreateGlobalWaitHandleName(GlobalMutexNames.RepositoryMap), false);

                return _map;
            }
        }

        /// <summary>
        /// Replaces the in-memory entries with the file's entries; when the file is missing or
        /// TryLoad fails, the current in-memory entries are kept unchanged.
        /// </summary>
        private void MergeMapAction()
        {
            // check if file exists
            if (!File.Exists(_mapConfigPath))
                return;

            // load map
            if (!_repositoryMapStorage.TryLoad(_mapConfigPath, out var map))
                return;

            // merge 
            this.Map.RepositoryScopeMap.Clear();
            // Clearing first keeps entries from an earlier load from appearing twice.
            this.Map.RepositoryScopeMap.AddRange(map.RepositoryScopeMap);
        }
        
        /// <summary>
        /// Looks up first without the mutex; on a miss it takes the mutex, reloads the file and
        /// searches again, so an entry that another holder of the mutex saved meanwhile is returned
        /// rather than a second identifier being generated for the same scope.
        /// </summary>
        public sealed override string GetOrCreateRepositoryIdentifier(RepositoryScopeMapInfo repositoryScopeMap)
        {
            var result = FindInMap(repositoryScopeMap);
            if (result == null)
            {
                SynchronizationHelper.SynchronousRun(() =>
                {
                    MergeMapAction();

                    result = FindInMap(repositoryScopeMap);
                    if (result == null)
                    {
                        result = new RepositoryScopeMap
                        {
                            ScopeMapInfo =
                            {
                                ScopeName = repositoryScopeMap.ScopeName,
                                ScopeId = repositoryScopeMap.ScopeId
                            },

                            MapIdentifier = _generator.CreateRepositoryIdentifier(repositoryScopeMap)
                        };

                        Map.RepositoryScopeMap.Add(result);

                        _repositoryMapStorage.Save(_mapConfigPath, Map);
                    }
                }, SynchronizationHelper.CreateGlobalWaitHandleName(GlobalMutexNames.RepositoryMap), false);
            }

            return result.MapIdentifier;
        }

        /// <summary>
        /// Reads only the in-memory map and does not reload the file, so entries saved elsewhere
        /// after the last load are not seen.
        /// </summary>
        public sealed override bool ContainsRepositoryIdentifier(RepositoryScopeMapInfo repositoryScopeMap)
        {
            return FindInMap(repositoryScopeMap) != null;
        }

        /// <summary>
        /// Follows the same reload-and-recheck steps as GetOrCreateRepositoryIdentifier, except
        /// that the caller supplies the identifier.
        /// </summary>
        public sealed override void CreateOrUpdateRepositoryIdentifier(RepositoryScopeMapInfo repositoryScopeMap, string identifier)
        {
            ThrowHelper.ThrowIfNull(repositoryScopeMap, nameof(repositoryScopeMap));
            ThrowHelper.ThrowIfNullOrEmpty(identifier, nameof(identifier));

            var result = FindInMap(repositoryScopeMap);
            if (result == null)
            {
                SynchronizationHelper.SynchronousRun(() =>
                {
                    MergeMapAction();

                    result = FindInMap(repositoryScopeMap);
                    if (result == null)
                    {
                        result = new RepositoryScopeMap
                        {
                            ScopeMapInfo =
                            {
                                ScopeName = repositoryScopeMap.ScopeName,
                                ScopeId = repositoryScopeMap.ScopeId
                            },

                            MapIdentifier = identifier
                        };

                        Map.RepositoryScopeMap.Add(result);

                        _repositoryMapStorage.Save(_mapConfigPath, Map);
                    }
                    else if (!result.MapIdentifier.Equals(identifier, StringComparison.OrdinalIgnoreCase))
                    {
                        result.MapIdentifier = identifier;
                        _repositoryMapStorage.Save(_mapConfigPath, Map);
                    }
                }, SynchronizationHelper.CreateGlobalWaitHandleName(GlobalMutexNames.RepositoryMap), false);
            }
            else
            {
                // Comparison ignores case: a stored "AbC" and a given "abc" return without saving,
                // and the stored casing is kept.
                if (result.MapIdentifier.Equals(identifier, StringComparison.OrdinalIgnoreCase))
                    return;

                SynchronizationHelper.SynchronousRun(() =>
                {
                    MergeMapAction();

                    // The reload in MergeMapAction replaces the list's entries, so result, found
                    // before the reload, may no longer be in the list; the search is repeated, and
                    // result is added back only when the file holds no entry for this scope.
                    var current = FindInMap(repositoryScopeMap);
                    if (current == null)
                        Map.RepositoryScopeMap.Add(result);
                    else
                        result = current;

                    result.MapIdentifier = identifier;
                    _repositoryMapStorage.Save(_mapConfigPath, Map);
                }, SynchronizationHelper.CreateGlobalWaitHandleName(GlobalMutexNames.RepositoryMap), false);
            }
        }

        /// <summary>
        /// Returns the first entry whose ScopeMapInfo Equals the given info, or null when none
        /// matches; reading Map here triggers the first load.
        /// </summary>
        protected virtual RepositoryScopeMap FindInMap(RepositoryScopeMapInfo rsmi)
        {
            return Map.RepositoryScopeMap.FirstOrDefault(t => t.ScopeMapInfo.Equals(rsmi));
        }
    }

    public class DefaultWindowsTempFileNameCreator : ITempFileNameCreator
    {
        public string GetTempFileName(string path)
        {
            // Path.GetTempFileName creates an empty file in the user's temp folder and returns
            // that file's path.
            return System.IO.Path.GetTempFileName();
        }
    }

    public class DirectoryTempFileNameCreator : ITempFileNameCreator
    {
        private readonly string _directory;

        public DirectoryTempFileNameCreator(string directory)
        {
            this._directory = directory;
        }

        public string GetTempFileName(string path)
        {
            // The name from FileHelper is joined to the directory given at construction.
            return Path.Combine(_directory, FileHelper.CreateTempFileName());
        }
    }

    /// <summary>
    /// Pairs a dump file or directory path with the time taken from its name; both properties are
    /// plain fields with no checks.
    /// </summary>
    public class DumpFileInfo
    {
        private string _filePath;
        private DateTime _fileTime;

        /// <summary>
        /// Get's or sets a file path to a dump file or directory.
        /// </summary>
        public string FilePath { get { return _filePath; } set { _filePath = value; } }

        /// <summary>
        /// Gets or sets Utc DateTime extracted from file path.
        /// </summary>
        public DateTime FileTime { get { return _fileTime; } set { _fileTime = value; } }
    }
}
