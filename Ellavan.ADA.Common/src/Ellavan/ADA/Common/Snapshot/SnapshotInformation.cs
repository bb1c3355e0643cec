/*
 * Mutable holder of a snapshot's name, time and error-log name. Equality uses only the name,
 * compared without regard to case, so time and error log never affect matching in lists or
 * lookups.
 */
using System;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Implements ISnapshotInformation interface
    /// </summary>
    public class SnapshotInformation : ISnapshotInformation
    {
        private string name;
        private DateTime date;
        private string errorLog;

        /// <summary>
        /// The name of snapshot
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The date of snapshot
        /// </summary>
        public DateTime TimeOfSnapshot
        {
            get { return date; }
            set { date = value; }
        }

        public string ErrorLogName
        {
            get { return errorLog; }
            set { errorLog = value; }
        }

        /// <summary>
        /// Returns false for null or for any object that is not a SnapshotInformation.
        /// </summary>
        public override bool Equals(object obj)
        {
            var snapshot = obj as SnapshotInformation;
            
            if(snapshot == null)
                return false;
            
            return this.Equals(snapshot);
        }

        /// <summary>
        /// Both objects must have a non-null Name, and the argument must not be null, or this
        /// throws.
        /// </summary>
        public bool Equals(SnapshotInformation snapshot)
        {
            return this.Name.Equals(snapshot.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Name must be set before the object is hashed, because GetHashCode is called on it.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }
    }
}
