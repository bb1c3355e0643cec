/*
 * Holds four settable values for one scope: an on/off flag, a name, and two snapshot descriptors.
 * One descriptor is for Aic data and the other is for Active Directory data. No logic or
 * validation runs when a value is set.
 */
namespace Ellavan.ADA.AicIntegration
{
    using Ellavan.ADA.Common.Snapshot;

    internal class AicScopeConfiguration
    {
        private bool enabled;
        private SnapshotInformation aicSnappshot;
        private SnapshotInformation adSnapshot;
        private string name;

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// AicSnapshot reads and writes the aicSnappshot field, while ActiveDirectorySnapshot uses
        /// the separate adSnapshot field, so the two snapshots are set and read independently.
        /// </summary>
        public SnapshotInformation AicSnapshot
        {
            get
            {
                return this.aicSnappshot;
            }

            set
            {
                this.aicSnappshot = value;
            }
        }

        public SnapshotInformation ActiveDirectorySnapshot
        {
            get
            {
                return this.adSnapshot;
            }

            set
            {
                this.adSnapshot = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }
    }
}
