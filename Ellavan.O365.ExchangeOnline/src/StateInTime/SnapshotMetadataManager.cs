/*
 * Reads and saves snapshot metadata at one fixed path through a synchronized file storage layered
 * over a backup storage.
 */
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    using Ellavan.Auditing.Services;

    public class SnapshotMetadataManager
    {
        /// <summary>
        /// Each manager instance creates its own storage wrapper, and both TryLoad and Save go
        /// through it with the path given at construction.
        /// </summary>
        private readonly ISettingsStorage<SnapshotMetadata> _storage =
            new SynchronizedSettingsFileStorage<SnapshotMetadata>(
                new SettingsFileBackupStorage<SnapshotMetadata>(), "33843EE2-EBD3-16BK-JHHY-6AE618D733B4");

        private readonly string _path;

        public SnapshotMetadataManager(string path)
        {
            this._path = path;
        }

        public bool TryLoad(out SnapshotMetadata metadata)
        {
            return _storage.TryLoad(_path, out metadata);
        }

        public void Save(SnapshotMetadata metadata)
        {
            _storage.Save(_path, metadata);
        }
    }
}
