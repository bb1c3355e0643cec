/*
 * Extends the folder catalog of historical sessions with zero and database sessions, kept as
 * subfolders of the same catalog folder and named by the SessionNames constants. These two are
 * served as new PathZeroSession objects, while deleting them goes through a PathHistoricalSession
 * built on the same path. Deleting the container removes the zero and database folders before the
 * base deletes the historical sessions and the catalog.
 */
using Ellavan.Common.Sit.Sessions.Session;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using static Ellavan.Common.Sit.Application.Constants;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions.Extended
{
    /// <summary>
    /// Represents a session container which supports zero and database sessions.
    /// </summary>
    internal class FolderContainerSessionsExtended : FolderContainerSessions, IContainerSessionsExtended
    {
        private readonly CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<ZeroSessionSnapshotKey, int>> zeroSnapshotVersionCreationPolicy;

        public FolderContainerSessionsExtended(string folder, IO.IFileOperators fileOperators, LockPolicy.ILockPolicy<string> lockPolicy, CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<Session.Historical.HistoricalSessionSnapshotKey, int>> creationPolicy, CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<ZeroSessionSnapshotKey, int>> zeroSnapshotVersionCreationPolicy) : base(folder, fileOperators, lockPolicy, creationPolicy)
        {
            // Stored without a null check, unlike the lock policy, which the base constructor
            // checks.
            this.zeroSnapshotVersionCreationPolicy = zeroSnapshotVersionCreationPolicy;
        }

        public IZeroSession ZeroSession => CreateZeroSession(GetPath(SessionNames.ZERO_SESSION));
        public IZeroSession DatabaseSession => CreateZeroSession(GetPath(SessionNames.DATABASE_SESSION));
        internal override void Delete()
        {
            // Each call builds a fresh session object just to delete its folder.
            GetPathSession(GetPath(SessionNames.ZERO_SESSION)).Delete();
            GetPathSession(GetPath(SessionNames.DATABASE_SESSION)).Delete();
            base.Delete();
        }

        public void DeleteZeroSession() => GetPathSession(GetPath(SessionNames.ZERO_SESSION)).Delete();
        public void DeleteDatabaseSession() => GetPathSession(GetPath(SessionNames.DATABASE_SESSION)).Delete();
        private PathZeroSession CreateZeroSession(string path) => new PathZeroSession(path, fileOperators, lockPolicy, zeroSnapshotVersionCreationPolicy);
    }
}
