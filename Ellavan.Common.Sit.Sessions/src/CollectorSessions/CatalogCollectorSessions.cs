/*
 * Keeps container sessions as subfolders of one catalog folder, with FolderCatalog handling the
 * folders and this class mapping each ContainerKey to a folder name and back through
 * SessionHelper. Each item is built on demand as a FolderContainerSessions from its folder path
 * and shares this catalog's file operators, lock policy and historical dictionary creation policy.
 * Deleting the catalog deletes each container folder through its own Delete before the base
 * removes the catalog.
 */
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.PersistentDictionary;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions
{
    public class CatalogCollectorSessions : FolderCatalog<ContainerKey, IContainerSessions>, ICollectorSessions
    {
        private readonly ILockPolicy<string> lockPolicy;
        /// <summary>
        /// Unlike lockPolicy this is not null-checked here, and it is passed unchanged to every
        /// FolderContainerSessions.
        /// </summary>
        private readonly ICreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy;


        public CatalogCollectorSessions(
            string path,
            IFileOperators fileOperators,
            ILockPolicy<string> lockPolicy,
            ICreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy)
            : base(path, fileOperators)
        {
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
            this.historicalSessionPersistentDictionaryCreationPolicy = historicalSessionPersistentDictionaryCreationPolicy;
        }


        public void ThrowIfNotAvailable()
            => SessionHelper.ThrowIfPathNotAvailable(this.path);


        /// <summary>
        /// Each child is deleted through a FolderContainerSessions first, so its own Delete logic
        /// runs before base.Delete removes the catalog folder.
        /// </summary>
        internal override void Delete()
        {
            foreach (var keyToFolderPair in GetKeyToFolderPairs())
                CreateFolderContainerSessions(keyToFolderPair.Value).Delete();

            base.Delete();
        }
        protected override IContainerSessions CreateItem(string folderPath)
            => CreateFolderContainerSessions(folderPath);


        /// <summary>
        /// This must stay the inverse of TryConvertFolderNameToKey, so a key written as a folder
        /// name reads back as the same key.
        /// </summary>
        protected override string ConvertKeyToFolderName(ContainerKey key)
            => SessionHelper.ConvertContainerKeyToString(key);


        protected override bool TryConvertFolderNameToKey(string folderName, out ContainerKey key)
            => SessionHelper.TryConvertStringToContainerKey(folderName, out key);


        /// <summary>
        /// A new instance is created on every call, so no container sessions object is cached
        /// between calls.
        /// </summary>
        private FolderContainerSessions CreateFolderContainerSessions(string folderPath)
            => new FolderContainerSessions(folderPath, this.fileOperators, this.lockPolicy, this.historicalSessionPersistentDictionaryCreationPolicy);
    }
}
