// Added: missing from this part; written from its callers (TeamsInfoLoader, RealTimeDBStorageFactory,
// StorageFactory) after 011's SnapshotInformationManager: the snapshots are the files of a
// date-named file repository, in time order.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class SnapshotInformationManager : ISnapshotInformationManager
    {
        private readonly DateTimeFileRepositoryManager repositoryManager;
        private LinkedList<SnapshotInformation> snapshots;

        public SnapshotInformationManager(DateTimeFileRepositoryManager repositoryManager)
        {
            this.repositoryManager = repositoryManager;
        }

        /// <summary>
        /// Loaded on first use; a file's time is its name before the repository's extension (which may hold
        /// dots of its own, as "Real_time.sqlite3" does; the time holds none): a file without one is left out.
        /// </summary>
        public IEnumerable<SnapshotInformation> Snapshots
        {
            get { return Loaded; }
        }

        private LinkedList<SnapshotInformation> Loaded
        {
            get { return snapshots ?? (snapshots = Load()); }
        }

        private LinkedList<SnapshotInformation> Load()
        {
            var list = new List<SnapshotInformation>();
            foreach (var file in repositoryManager.GetFiles())
            {
                try
                {
                    list.Add(new SnapshotInformation { Name = file, TimeOfSnapshot = DateTimeFunctions.UtcUnderscoreStringToDateTime(Path.GetFileName(file).Split('.')[0]) });
                }
                catch (System.FormatException)
                {
                }
            }

            return new LinkedList<SnapshotInformation>(list.OrderBy(s => s.TimeOfSnapshot));
        }

        public SnapshotInformation Previous(SnapshotInformation snapshot)
        {
            return Loaded.Find(snapshot)?.Previous?.Value;
        }

        public SnapshotInformation Next(SnapshotInformation snapshot)
        {
            return Loaded.Find(snapshot)?.Next?.Value;
        }
    }
}
