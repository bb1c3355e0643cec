using System;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Written from its callers (the snapshot map builders and storages): the map entry of one
    /// snapshot record, "GUID # path # name~value # ...", at its position in the file.
    /// </summary>
    public static class SnapshotMapDataFactory
    {
        private const char FieldDelimiter = '#';
        private const int GuidLength = 36;

        /// <summary>
        /// The record's GUID (the last 36 characters of its first field, as ADObject reads it), a hash
        /// of the record and its position; null when the line holds no GUID.
        /// </summary>
        public static SnapshotMapData Create(string line, long position)
        {
            if (string.IsNullOrEmpty(line))
                return null;
            int end = line.IndexOf(FieldDelimiter);
            string first = end < 0 ? line : line.Substring(0, end);
            if (first.Length > GuidLength)
                first = first.Substring(first.Length - GuidLength);
            Guid guid;
            if (!Guid.TryParse(first, out guid))
                return null;
            return new SnapshotMapData(guid.ToString(), line.GetHashCode(), position);
        }
    }
}
