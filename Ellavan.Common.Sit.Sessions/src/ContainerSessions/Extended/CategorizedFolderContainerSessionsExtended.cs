/*
 * Extends the flat-folder historical container with a zero session and a database session. Each of
 * these is kept in its own folder, given as a full path rather than placed under the historical
 * base path. Both are served as new PathZeroSession objects that reuse the inherited file
 * operators and lock policy, with a separate snapshot version creation policy. Deleting the
 * container removes the historical folder first, then the zero and database folders.
 */
using System;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Extended
{
    /// <summary>
    /// Represents legacy storage, that does not support categorization, see <see cref="FolderContainerSessionsExtended"/> instead.
    /// </summary>
    internal class CategorizedFolderContainerSessionsExtended : CategorizedFolderContainerSessions, IContainerSessionsExtended
    {
        private readonly CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<ZeroSessionSnapshotKey, int>> zeroSnapshotVersionCreationPolicy;
        private readonly string zeroSessionFullPath;
        private readonly string databaseSessionFullPath;

        public CategorizedFolderContainerSessionsExtended(string zeroSessionBasePath, string databaseSessionBasePath, string historicalSessionBasePath, LockPolicy.ILockPolicy<string> lockPolicy, CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<Session.Historical.HistoricalSessionSnapshotKey, int>> historicalSnapshotCreationPolicy, CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<ZeroSessionSnapshotKey, int>> zeroSnapshotVersionCreationPolicy, IO.IFileOperators fileOperators) : base(historicalSessionBasePath, lockPolicy, historicalSnapshotCreationPolicy, fileOperators)
        {
            // These paths reject null but, unlike the historical base path, are not checked for
            // empty strings.
            this.zeroSessionFullPath = zeroSessionBasePath ?? throw new ArgumentNullException(nameof(zeroSessionBasePath));
            this.databaseSessionFullPath = databaseSessionBasePath ?? throw new ArgumentNullException(nameof(databaseSessionBasePath));
            this.zeroSnapshotVersionCreationPolicy = zeroSnapshotVersionCreationPolicy ?? throw new ArgumentNullException(nameof(zeroSnapshotVersionCreationPolicy));
        }

        /// <summary>
        /// Each read builds a new session object, so two reads give two instances over the same
        /// folder.
        /// </summary>
        public IZeroSession ZeroSession => CreateZeroSession(zeroSessionFullPath);
        public IZeroSession DatabaseSession => CreateZeroSession(databaseSessionFullPath);
        /// <summary>
        /// Deletes the folder recursively and directly, without going through a session object; a
        /// missing folder is ignored.
        /// </summary>
        public void DeleteZeroSession() => DeleteFolderIfExists(zeroSessionFullPath);
        public void DeleteDatabaseSession() => DeleteFolderIfExists(databaseSessionFullPath);

        internal override void Delete()
        {
            base.Delete();
            DeleteFolderIfExists(zeroSessionFullPath);
            DeleteFolderIfExists(databaseSessionFullPath);
        }

        private PathZeroSession CreateZeroSession(string path) => new PathZeroSession(path, fileOperators, lockPolicy, zeroSnapshotVersionCreationPolicy);
    }
}
