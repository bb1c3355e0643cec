/*
 * Runs the everyone-shared processing on a snapshot stored at a path. Process opens a
 * PathSnapshotHolder at that path under the given lock policy and hands it to a new
 * EveryoneSharedSnapshotProcessor. Each call builds a fresh holder and processor.
 */
using Ellavan.Spa.Common.IO;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    public class PathSnapshotProcessor
    {
        private readonly string _sqLitePath;
        private IContextLockPolicy<string> _snapshotLockPolicy;

        /// <summary>
        /// The static constructor runs once, before the first instance is created or any static
        /// member is used, so the snapshot creation policy is registered before any holder exists.
        /// </summary>
        static PathSnapshotProcessor()
        {
            Factory.RegisterSnapshotCreationPolicy();
        }

        public PathSnapshotProcessor(string snapshotPath, IContextLockPolicy<string> snapshotLockPolicy)
        {
            _sqLitePath = snapshotPath;
            _snapshotLockPolicy = snapshotLockPolicy;
        }

        public void Process()
        {
            ISnapshotHolder snapshotHolder = SetupDatabase(_sqLitePath, _snapshotLockPolicy);
            ISnapshotProcessor<ISnapshotHolder> everyoneSharedSnapshotProcessor = GetFinder();
            everyoneSharedSnapshotProcessor.Process(snapshotHolder);
        }

        private ISnapshotProcessor<ISnapshotHolder> GetFinder()
        {
            return new EveryoneSharedSnapshotProcessor();
        }

        private ISnapshotHolder SetupDatabase(string path, IContextLockPolicy<string> policy)
        {
            return new PathSnapshotHolder(path, policy);
        }
    }
}
