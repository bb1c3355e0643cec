/*
 * Serializable holder for the time a directory snapshot was taken, stored without conversion.
 */
using System;

namespace Ellavan.ADA.Common.Settings {

    [Serializable]
    public class ActiveDirectorySnapshotSettings {

        private DateTime timeOfSnapshot;
        public DateTime TimeOfSnapshot
        {
            get { return this.timeOfSnapshot; }
            set { this.timeOfSnapshot = value; }
        }
    }
}
