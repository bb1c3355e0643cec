/*
 * Keeps extended container sessions as subfolders of one catalog folder, with FolderCatalog
 * handling the folders and this class mapping each ContainerKey to a folder name and back through
 * SessionHelper. Each item is built on demand as a FolderContainerSessionsExtended from its folder
 * path and shares this catalog's file operators, lock policy and both persistent dictionary
 * creation policies, one for historical and one for zero session snapshots. It mirrors
 * CatalogCollectorSessions apart from the item type and the added zero session policy.
 */
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.PersistentDictionary;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Sessions.CollectorSessions.Extended
{
    public class CatalogCollectorSessionsExtended : FolderCatalog<ContainerKey, IContainerSessionsExtended>, ICollectorSessionsExtended
    {
        private readonly ILockPolicy<string> lockPolicy;

        /// <summary>
        /// Neither creation policy is null-checked here, only lockPolicy is; both are passed
        /// unchanged to every container.
        /// </summary>
        private readonly ICreationPolicy<string, IPersistentDictionary<ZeroSessionSnapshotKey, int>> zeroSessionPersistentDictionaryCreationPolicy;
        private readonly ICreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy;


        /// <summary>
        /// The constructor takes the historical policy before the zero policy, the reverse of the
        /// field order.
        /// </summary>
        public CatalogCollectorSessionsExtended(
            string path,
            IFileOperators fileOperators,
            ILockPolicy<string> lockPolicy,
            ICreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>> historicalSessionPersistentDictionaryCreationPolicy,
            ICreationPolicy<string, IPersistentDictionary<ZeroSessionSnapshotKey, int>> zeroSessionPersistentDictionaryCreationPolicy)
            : base(path, fileOperators)
        {
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
            this.historicalSessionPersistentDictionaryCreationPolicy = historicalSessionPersistentDictionaryCreationPolicy;
            this.zeroSessionPersistentDictionaryCreationPolicy = zeroSessionPersistentDictionaryCreationPolicy;
        }


        public void ThrowIfNotAvailable()
            => SessionHelper.ThrowIfPathNotAvailable(this.path);


        /// <summary>
        /// Each container folder is deleted through its own FolderContainerSessionsExtended before
        /// base.Delete removes the catalog folder, so container-level cleanup runs first.
        /// </summary>
        internal override void Delete()
        {
            foreach (var keyToFolderPair in GetKeyToFolderPairs())
                CreateFolderContainerSessions(keyToFolderPair.Value).Delete();

            base.Delete();
        }


        protected override IContainerSessionsExtended CreateItem(string folderPath)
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
        /// A new instance is built per call with the historical policy passed before the zero
        /// policy, so no container object is cached between calls.
        /// </summary>
        private FolderContainerSessionsExtended CreateFolderContainerSessions(string folderPath)
            => new FolderContainerSessionsExtended(
                folderPath,
                this.fileOperators,
                this.lockPolicy,
                this.historicalSessionPersistentDictionaryCreationPolicy,
                this.zeroSessionPersistentDictionaryCreationPolicy);
    }
}
