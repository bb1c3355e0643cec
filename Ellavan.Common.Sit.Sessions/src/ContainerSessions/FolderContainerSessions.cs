/*
 * Stores historical sessions as subfolders of one catalog folder. The generic folder catalog does
 * the listing and path handling, and this class supplies key conversion and session creation. Keys
 * map to folder names and back through SessionHelper. Every item is a new PathHistoricalSession
 * over its folder, sharing the container's lock policy and snapshot dictionary creation policy.
 */
namespace Ellavan.Common.Sit.Sessions.ContainerSessions
{
    /// <summary>
    /// Represents a session container where subfolders are Historical and Zero session's ones.
    /// </summary>
    internal class FolderContainerSessions : Catalog.FolderCatalog<SessionKey, Session.Historical.IHistoricalSession>, IContainerSessions
    {
        protected readonly LockPolicy.ILockPolicy<string> lockPolicy;
        protected readonly CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<Session.Historical.HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy;

        public FolderContainerSessions(string folder, IO.IFileOperators fileOperators, LockPolicy.ILockPolicy<string> lockPolicy, CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<Session.Historical.HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy) : base(folder, fileOperators )
        {
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
            // Only the lock policy is null-checked; a null creation policy is passed on to every
            // session as is.
            this.historicalSessionPersistentDictionaryCreationPolicy = historicalSessionPersistentDictionaryCreationPolicy;
        }

        internal override void Delete()
        {
            // Each session found by the catalog is deleted through its own Delete before
            // base.Delete runs.
            foreach (var entry in GetKeyToFolderPairs())
                GetPathSession(entry.Value).Delete();
            base.Delete();
        }
        protected override Session.Historical.IHistoricalSession CreateItem(string path) => GetPathSession(path);
        protected override string ConvertKeyToFolderName(SessionKey key) => SessionHelper.ConvertSessionKeyToName(key);
        protected override bool TryConvertFolderNameToKey(string value, out SessionKey key) => SessionHelper.TryConvertToSessionKey(value, out key);
        /// <summary>
        /// Goes from key to folder name to path, then deletes through a new session object on that
        /// path.
        /// </summary>
        protected override void DeleteCore(SessionKey key) => GetPathSession(GetPath(ConvertKeyToFolderName(key))).Delete();

        protected Session.Historical.PathHistoricalSession GetPathSession(string path) => new Session.Historical.PathHistoricalSession(path, fileOperators, lockPolicy, historicalSessionPersistentDictionaryCreationPolicy);
    }
}
