/*
 * Builds snapshot and real-time property storages from files kept in a repository. A snapshot file
 * is found by time, decompressed once into the current data-scope temp directory under a global
 * named lock, and then opened for shared reading. An alert dump is copied under another global
 * lock into a temp file that is deleted when closed. The real-time holder reads the dump and then
 * the snapshot in one pass each, feeding every line and its start offset to several map builders.
 * It then pairs the alert index and the snapshot index for each kind of key into combined
 * storages, and the storages over one file share that file's reader.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Principal;
    using System.Text;

    using Ellavan.ADA.Common.IO;
    using Ellavan.ADA.Common.Repository;
    using Ellavan.Common.ActiveDirectory;
    using Ellavan.Common.Services.IO;
    using Ellavan.Common.Services.Threading;

    /// <summary>
    /// Represents a static factory class for property value storage objects.
    /// </summary>
    public static class PropertyValueStorageFactory
    {
        #region Static Fields

        /// <summary>
        /// Joined with the domain into a Global\ mutex name, so copying the dump is serialized
        /// across sessions for the same domain.
        /// </summary>
        internal static readonly string RealTimeMutexPrefix = "SnapshotFactory_PropertyValueStorageFactory_AlertDumpFileName";

        /// <summary>
        /// Joined with the data scope into the lock name that guards decompressing snapshots into
        /// the temp directory.
        /// </summary>
        private static readonly string TempSnapshotGlobalFileLockKey = "SnapshotFactory_PropertyValueStorageFactory_CompressedSnapshotFileName";

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns null when no snapshot exists for snapshotTime. Otherwise the object-id index is
        /// built by one full pass over the reader, and later lookups seek within that same reader.
        /// </summary>
        internal static SnapshotReadOnlyStorage<Guid> CreateSnapshotStorage(DateTime snapshotTime, Repository repository, string dataScope)
        {
            Trace.TraceInformation($@"Creating File System storage for snapshot time: {snapshotTime}");

            if (repository == null)
            {
                Trace.TraceInformation(string.Format("Repository is: {0}", repository));
            }

            if (!string.IsNullOrEmpty(dataScope))
            {
                Trace.TraceInformation(@"Data Scope: " + dataScope);
            }

            PositionableStreamReader reader = OpenSnapshotFile(snapshotTime, repository, dataScope);
            if (reader == null)
            {
                return null;
            }

            return new SnapshotReadOnlyStorage<Guid>(CreateEditableSnapshot(reader), reader, dataScope, false);
        }

        /// <summary>
        /// A missing file is created empty and gives an empty index, while an existing one is
        /// opened through CompressedFile before indexing.
        /// </summary>
        internal static SnapshotPropertiesStorage<Guid> CreateFileIndex(string alertFileName, Encoding encoding)
        {
            if (!string.IsNullOrEmpty(alertFileName))
            {
                Trace.TraceInformation(@"Alert File Name: " + alertFileName);
            }

            PositionableStreamReader alertSnapshotReader = OpenOrCreateFile(alertFileName, encoding);
            return new SnapshotPropertiesStorage<Guid>(CreateEditableSnapshot(alertSnapshotReader), alertSnapshotReader);
        }

        /// <summary>
        /// Returns null when no snapshot exists for timeOfSnapshot, and in that case the dump copy
        /// is closed first.
        /// </summary>
        public static RealTimeReadOnlyStorageHolder CreateRealTimeReadOnlyStorageHolder(
            string domain,
            Repository repository,
            DateTime timeOfSnapshot)
        {
            string alertDumpFileName = null;

            // With no dump file an empty temporary file is opened instead.
            if (File.Exists(StringFunctions.MakeAlertDumpFileName(repository.RealTimeDirectory)))
            {
                // The temp name is created and the dump is copied inside the domain-keyed global
                // lock.
                SynchronizationHelper.SynchronousRun(
                    () =>
                        {
                            alertDumpFileName = FileHelper.CreateTempFileName(repository.RealTimeDirectory);

                            FileHelper.CopyFileSafe(
                                StringFunctions.MakeAlertDumpFileName(repository.RealTimeDirectory),
                                alertDumpFileName);
                        },
                    @"Global\" + RealTimeMutexPrefix + @"_" + domain,
                    false);
            }

            if (alertDumpFileName == null)
            {
                alertDumpFileName = FileHelper.CreateTempFileName(repository.RealTimeDirectory);
            }

            // The copy is opened with DeleteOnClose, so disposing this reader removes the temp
            // file.
            PositionableStreamReader alertSnapshotReader = OpenTempFile(alertDumpFileName, Encoding.UTF8);

            var objectIdBuilder = new SnapshotMapBuilder3();
            var sidBuilder = new SidSnapshotMapBuilder();
            var distinguishedNameBuilder = new PropertiesMapBuilder();
            var typeBuilder = new SnapshotMapBuilder2();
            var managerUsersBuilder = new ContentsStorage();
            var organizationalUnitChildrenBuilder = new SnapshotMapStorage();

            while (!alertSnapshotReader.EndOfStream)
            {
                // The offset is taken before ReadLine, so it marks the start of the line that the
                // storages later seek back to.
                long position = alertSnapshotReader.Position;
                string line = alertSnapshotReader.ReadLine();

                // The same parsed object and raw line go to every builder, so all indexes cover
                // the same set of lines.
                SnapshotMapData caObject = SnapshotMapDataFactory.Create(line, position);
                objectIdBuilder.Append(caObject, line);
                sidBuilder.Append(caObject, line);
                distinguishedNameBuilder.Append(caObject, line);
                managerUsersBuilder.Append(caObject, line);
                organizationalUnitChildrenBuilder.Append(caObject, line);
                typeBuilder.Append(caObject, line);
            }

            // These four alert storages all read through alertSnapshotReader.
            var alertObjectIdMap = new SnapshotPropertiesStorage<Guid>(objectIdBuilder.BuildMap(), alertSnapshotReader);
            var alertSidMap = new SnapshotPropertiesStorage<SecurityIdentifier>(sidBuilder.BuildMap(), alertSnapshotReader);
            var alertDistinguishedNameMap = new SnapshotPropertiesStorage<string>(distinguishedNameBuilder.BuildMap(), alertSnapshotReader);
            var alertTypeMap = new SnapshotPropertiesStorage<string>(typeBuilder.BuildMap(), alertSnapshotReader);

            // Fresh builders keep alert rows out of the snapshot maps. Manager users use
            // GuidContentsStorage here, while the alert pass used ContentsStorage.
            objectIdBuilder = new SnapshotMapBuilder3();
            sidBuilder = new SidSnapshotMapBuilder();
            distinguishedNameBuilder = new PropertiesMapBuilder();
            typeBuilder = new SnapshotMapBuilder2();
            var organizationalUnitChildrenSnapshotBuilder = new SnapshotMapStorage();
            var managerUsersSnapshotBuilder = new GuidContentsStorage();

            // If no snapshot exists for this time this returns null, and then null is returned
            // after the dump reader is closed.
            PositionableStreamReader snapshotReader = OpenSnapshotFile(timeOfSnapshot, repository, domain);
            if (snapshotReader == null)
            {
                // Closing the reader also deletes the temp dump copy.
                alertSnapshotReader.Dispose();
                return null;
            }

            while (!snapshotReader.EndOfStream)
            {
                long position = snapshotReader.Position;
                string line = snapshotReader.ReadLine();

                SnapshotMapData caObject = SnapshotMapDataFactory.Create(line, position);
                objectIdBuilder.Append(caObject, line);
                sidBuilder.Append(caObject, line);
                distinguishedNameBuilder.Append(caObject, line);
                managerUsersSnapshotBuilder.Append(caObject, line);
                organizationalUnitChildrenSnapshotBuilder.Append(caObject, line);
                typeBuilder.Append(caObject, line);
            }

            // All snapshot-side storages share snapshotReader.
            var objectIdMap = new SnapshotReadOnlyStorage<Guid>(objectIdBuilder.BuildMap(), snapshotReader, domain, false);
            var SSsMap = new SnapshotReadOnlyStorage<SecurityIdentifier>(sidBuilder.BuildMap(), snapshotReader, domain, false);
            var SSdnMap = new SnapshotReadOnlyStorage<string>(distinguishedNameBuilder.BuildMap(), snapshotReader, domain, false);
            var SStypeMap = new SnapshotReadOnlyStorage<string>(typeBuilder.BuildMap(), snapshotReader, domain, false);

            // Must be built before the manager-users and OU-children maps, because both of their
            // builders take dnMap.
            var dnMap = new FloatingRealTimeReadOnlyStorage<string>(alertDistinguishedNameMap, SSdnMap, objectIdMap);

            var storage = new RealTimeReadOnlyStorageObjectId(alertObjectIdMap, objectIdMap);

            var typeMap = new RealTimeReadOnlyStorage<string>(alertTypeMap, SStypeMap, true);

            // The alert side uses GetPropertyStorageMap, and the builder's positions are also
            // passed to the backlink storage.
            var managerUsersAlertFileIndex = new SnapshotPropertiesStorage<Guid>(managerUsersBuilder.GetPropertyStorageMap(), alertSnapshotReader);
            var managerUsersFileSystemReadOnlyStorage = new SnapshotReadOnlyStorage<Guid>(managerUsersSnapshotBuilder.BuildObjectMap(dnMap), snapshotReader, domain, false);

            var managerUsers =
                new BacklinkRealTimeReadOnlyStorage<Guid>(managerUsersAlertFileIndex, managerUsersFileSystemReadOnlyStorage, managerUsersBuilder.GetPositions());

            // The alert side is built with true and the snapshot side with false. Both resolve
            // through dnMap.
            var childrenAlertFileSystemIndex = new SnapshotPropertiesStorage<Guid>(organizationalUnitChildrenBuilder.BuildObjectPropertiesMap(dnMap, true), alertSnapshotReader);
            var childrenFileSystemReadOnlyStorage = new SnapshotReadOnlyStorage<Guid>(organizationalUnitChildrenSnapshotBuilder.BuildObjectPropertiesMap(dnMap, false), snapshotReader, domain, false);

            // The arguments follow the constructor's order: object id, SID, DN, type, manager
            // users, OU children. SID and type are combined with true, and OU children with false.
            return new RealTimeReadOnlyStorageHolder(
                storage,
                new RealTimeReadOnlyStorage<SecurityIdentifier>(alertSidMap, SSsMap, true),
                dnMap,
                typeMap,
                managerUsers,
                new RealTimeReadOnlyStorage<Guid>(childrenAlertFileSystemIndex, childrenFileSystemReadOnlyStorage, false));
        }

        #endregion

        #region Methods

        private static FileStream OpenCompressForRead(string fileName)
        {
            return new CompressedFile(fileName).BeginUsingStream();
        }

        /// <summary>
        /// A missing file is created read/write with no sharing, so it starts empty. An existing
        /// file is opened through CompressedFile.
        /// </summary>
        internal static PositionableStreamReader OpenOrCreateFile(string fileName, Encoding encoding)
        {
            FileStream stream;
            if (!File.Exists(fileName))
            {
                stream = new FileStream(
                    fileName,
                    FileMode.OpenOrCreate,
                    FileAccess.ReadWrite,
                    FileShare.None);
            }
            else
            {
                stream = OpenCompressForRead(fileName);
            }

            return new EscapedLineReader(stream, encoding, true);
        }

        /// <summary>
        /// Read-only and unshared. OpenOrCreate means a missing name gives an empty file, and
        /// DeleteOnClose removes it when the stream closes.
        /// </summary>
        internal static PositionableStreamReader OpenTempFile(string fileName, Encoding encoding)
        {
            var stream = new FileStream(
                            fileName,
                            FileMode.OpenOrCreate,
                            FileAccess.Read,
                            FileShare.None,
                            4096,
                            FileOptions.DeleteOnClose);

            return new EscapedLineReader(stream, encoding, true);
        }

        /// <summary>
        /// Returns null when the manager finds no snapshot for snapshotTime. Otherwise it returns a
        /// reader over the decompressed copy.
        /// </summary>
        internal static PositionableStreamReader OpenSnapshotFile(DateTime snapshotTime, Repository repository, string dataScope)
        {
            var snapshotFileManager = new SnapshotInformationManager(
                repository.BaseDirectory,
                ADSnapshot.GetSnapshotFileExt(),
                SnapshotType.File,
                true);

            var snapshotInformation = snapshotFileManager.Find(snapshotTime);

            if (snapshotInformation == null)
            {
                return null;
            }

            // Only the file name is kept. For example, a snapshot named "base\x.snap" goes to
            // "tempScopeDir\x.snap".
            var tempDestination = Path.GetFileName(snapshotInformation.Name);

            string locationString = repository.TempDirectory.GetCurrentSnapshotDataScopeDirectoryPath();

            string destination = Path.Combine(locationString, tempDestination);

            SynchronizationHelper.SynchronousRun(
                () =>
                    {
                        // Decompression happens only when the copy is absent. The directory is
                        // emptied first, so one decompressed snapshot at a time stays there for
                        // this scope.
                        if (!File.Exists(destination))
                        {
                            DirectoryHelper.Empty(locationString);

                            CompressedFile.DecompressTo(snapshotInformation.Name, destination);
                        }
                    },
                SynchronizationHelper.CreateGlobalWaitHandleName(@"Global\" + TempSnapshotGlobalFileLockKey + @"_" + dataScope),
                false);

            // FileShare.Read lets other readers open the same decompressed copy at the same time.
            return new PositionableStreamReader(new FileStream(destination, FileMode.Open, FileAccess.Read, FileShare.Read), false);
        }

        /// <summary>
        /// Indexes by object id in one pass, skipping lines whose parse gives null. Each kept line
        /// is stored with its start offset.
        /// </summary>
        private static IObjectPropertiesStorageMap<Guid> CreateEditableSnapshot(PositionableStreamReader caReader)
        {
            var caObjectIdBuilder = new SnapshotMapBuilder3();
            while (!caReader.EndOfStream)
            {
                long position = caReader.Position;
                string line = caReader.ReadLine();

                // Offset 0 is given here because only the null check is used. The real offset goes
                // to Append.
                SnapshotMapData caObject = SnapshotMapDataFactory.Create(line, 0);
                if (caObject != null)
                {
                    caObjectIdBuilder.Append(line, position);
                }
            }

            return caObjectIdBuilder.BuildMap();
        }

        #endregion
    }
}
