// Added: missing from this part; its callers here use it as 011 (Ellavan.ADA.Common.Snapshot) has it,
// for this part's ISnapshotInformation.
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// One snapshot: its file (or folder) name, its time and its error log name.
    /// </summary>
    public class SnapshotInformation : ISnapshotInformation
    {
        public string Name { get; set; }

        public DateTime TimeOfSnapshot { get; set; }

        public string ErrorLogName { get; set; }

        /// <summary>
        /// Two snapshots are equal when their names match ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            var snapshot = obj as SnapshotInformation;
            return snapshot != null && string.Equals(Name, snapshot.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }
    }
}
