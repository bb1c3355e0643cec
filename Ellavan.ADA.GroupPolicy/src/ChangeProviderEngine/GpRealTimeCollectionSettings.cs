/*
 * Serializable holder for the pocket settings that govern unsynced AD changes during real-time
 * Group Policy collection.
 */
using System;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    [Serializable]
    public class GpRealTimeCollectionSettings
    {
        /// <summary>
        /// Initialised inline, so PocketSettings returns a default instance right after
        /// construction.
        /// </summary>
        private UnsyncedAdChangesPocketSettings _unsyncedAdChanges = new UnsyncedAdChangesPocketSettings();

        public GpRealTimeCollectionSettings()
        {
        }

        public UnsyncedAdChangesPocketSettings PocketSettings
        {
            get { return _unsyncedAdChanges; }
        }

        private void PocketSettings_Set(UnsyncedAdChangesPocketSettings value)
        {
            _unsyncedAdChanges = value;
        }
    }
}
