/*
 * Holds one DirSync option: how many seconds polling for changes may run before it is forced to
 * stop, 3600 by default.
 */
namespace Ellavan.ADA.Common.Settings
{
    public class DirSyncDataCollectionSettings
    {
        private int forceQuitDirSyncSearchAfter = 3600;

        public DirSyncDataCollectionSettings()
        {
        }

        public int ForceQuitPollingChangesAfterSeconds
        {
            get => forceQuitDirSyncSearchAfter;
            set => forceQuitDirSyncSearchAfter = value;
        }
    }
}
