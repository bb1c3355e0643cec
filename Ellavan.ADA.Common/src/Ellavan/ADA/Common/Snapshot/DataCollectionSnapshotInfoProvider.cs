/*
 * Pairs the current Active Directory snapshot information, taken from the shared settings
 * singleton, with a previous snapshot from a file repository. If the current snapshot has no name,
 * previous stays null. Otherwise a snapshot whose TimeOfSnapshot equals the constructor's date is
 * used. When no date was given or none matches exactly, SnapshotInformationManager.Previous picks
 * one instead.
 */
using System;
using System.Linq;

namespace Ellavan.ADA.Common.Snapshot
{
    public class DataCollectionSnapshotInfoProvider : ISnapshotInfoProvider
    {
        private string repository;
        private DateTime previousSnapshotDate;

        public DataCollectionSnapshotInfoProvider(string repository)
        {
            this.repository = repository;
        }

        public DataCollectionSnapshotInfoProvider(string repository, DateTime previousSnapshotDate)
        {
            this.repository = repository;
            this.previousSnapshotDate = previousSnapshotDate;
        }

        public SnapshotPairInfo GetSnapshotInfo()
        {
            ISnapshotInformation current = Singleton<Settings.SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation;

            ISnapshotInformation previous = null;
            if (!string.IsNullOrEmpty(current.Name))
            {
                var snapshotInformationManager = new SnapshotInformationManager(repository, ADSnapshot.GetSnapshotFileExt(), SnapshotType.File, true);
                
                // A default DateTime means no date was supplied, as with the one-argument
                // constructor.
                if (previousSnapshotDate != default(DateTime))
                {
                    previous = snapshotInformationManager.Snapshots.FirstOrDefault(s => s.TimeOfSnapshot == previousSnapshotDate);
                }
                
                if(previous == null)
                {
                    previous = snapshotInformationManager.Previous(Singleton<Settings.SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation);
                }
            }

            return new SnapshotPairInfo(previous, current);
        }
    }
}
