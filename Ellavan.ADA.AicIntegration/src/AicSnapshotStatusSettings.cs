/*
 * Holds the persisted hash and time of a snapshot, which AicSnapshotStatusSettingsManager loads
 * and saves. ToString gives both values on one line.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System;

    public class AicSnapshotStatusSettings
    {
        /// <summary>
        /// Zero until set, and the type applies no checks to either value.
        /// </summary>
        private long snapshotHash;

        private DateTime timeOfSnapshot;

        public long SnapshotHash
        {
            get
            {
                return this.snapshotHash;
            }

            set
            {
                this.snapshotHash = value;
            }
        }

        public DateTime TimeOfSnapshot
        {
            get
            {
                return this.timeOfSnapshot;
            }

            set
            {
                this.timeOfSnapshot = value;
            }
        }

        public override string ToString()
        {
            return $"SnapshotHash={this.SnapshotHash}, SnapshotTime={this.TimeOfSnapshot}";
        }
    }
}
