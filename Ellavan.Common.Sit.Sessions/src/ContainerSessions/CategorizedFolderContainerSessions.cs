/*
 * Lists, creates and deletes historical sessions, each stored as one subfolder directly under a
 * single base folder. Session keys are read back from subfolder names through SessionHelper. Each
 * returned session is a new PathHistoricalSession over its subfolder, sharing the container's file
 * operators, lock policy and snapshot dictionary creation policy. Nothing is cached, so every read
 * of Items rescans the disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.Sit.Sessions.ContainerSessions
{
    /// <summary>
    /// Represents legacy storage, that does not support categorization, see <see cref="FolderContainerSessions"/> instead.
    /// </summary>
    internal class CategorizedFolderContainerSessions : IContainerSessions
    {
        protected readonly string historicalSessionsBasePath;
        protected readonly IO.IFileOperators fileOperators;
        protected readonly LockPolicy.ILockPolicy<string> lockPolicy;
        protected readonly CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<Session.Historical.HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy;

        public CategorizedFolderContainerSessions(string historicalSessionsBasePath, LockPolicy.ILockPolicy<string> lockPolicy, CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<Session.Historical.HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy, IO.IFileOperators fileOperators)
        {
            // The base path goes through Throw.IfNullOrEmptyElseReturn, and the two policies
            // reject null, while a null fileOperators falls back to SystemFileOperators.Instance.
            this.historicalSessionsBasePath = Throw.IfNullOrEmptyElseReturn(historicalSessionsBasePath, nameof(historicalSessionsBasePath));
            this.lockPolicy = lockPolicy ?? throw new ArgumentNullException(nameof(lockPolicy));
            this.historicalSessionPersistentDictionaryCreationPolicy = historicalSessionPersistentDictionaryCreationPolicy ?? throw new ArgumentNullException(nameof(historicalSessionPersistentDictionaryCreationPolicy));
            this.fileOperators = fileOperators ?? IO.SystemFileOperators.Instance;
        }

        /// <summary>
        /// Rebuilt on every access; ToDictionary throws ArgumentException if two subfolder names
        /// convert to equal keys.
        /// </summary>
        public IDictionary<SessionKey, Session.Historical.IHistoricalSession> Items => GetSessionKeys().ToDictionary(d => d, d => CreateItem(d));
        /// <summary>
        /// Only builds the session object for the key's path; this line itself neither checks nor
        /// touches the disk.
        /// </summary>
        public Session.Historical.IHistoricalSession Create(SessionKey key) => CreateItem(key);

        public virtual void Delete(SessionKey key) => DeleteFolderIfExists(ConvertSessionKeyToNameFullPath(key));
        /// <summary>
        /// Removes the whole base folder recursively, so every session under it goes at once.
        /// </summary>
        internal virtual void Delete() => DeleteFolderIfExists(historicalSessionsBasePath);

        protected void DeleteFolderIfExists(string folder)
        {
            if (fileOperators.Directory.Exists(folder))
                fileOperators.Directory.Delete(folder, true);
        }

        private IEnumerable<SessionKey> GetSessionKeys()
        {
            // A missing base folder yields an empty sequence rather than an exception.
            if (!fileOperators.Directory.Exists(historicalSessionsBasePath))
                yield break;

            var subfolderPaths = fileOperators.Directory.GetDirectories(historicalSessionsBasePath);
            foreach (var subfolderPath in subfolderPaths)
            {
                // Subfolders whose names do not convert to a session key are skipped silently.
                if (!SessionHelper.TryConvertToSessionKey(fileOperators.Path.GetFileName(subfolderPath), out SessionKey sessionKey))
                    continue;

                yield return sessionKey;
            }
        }

        private string ConvertSessionKeyToNameFullPath(SessionKey key) => fileOperators.Path.Combine(historicalSessionsBasePath, SessionHelper.ConvertSessionKeyToName(key));
        private Session.Historical.IHistoricalSession CreateItem(SessionKey key) => new Session.Historical.PathHistoricalSession(ConvertSessionKeyToNameFullPath(key), fileOperators, lockPolicy, historicalSessionPersistentDictionaryCreationPolicy);
    }
}
