// Added: missing from this part; as 011 (Ellavan.ADA.Common.Snapshot) has it: where one object's line
// starts in a snapshot file.
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    [Serializable]
    public class SnapshotMapData
    {
        public SnapshotMapData(string guid, int hash, long position)
        {
            // Throws when the text is not a Guid.
            Guid = new Guid(guid);
            Hash = hash;
            Position = position;
        }

        public Guid Guid { get; }

        public long Position { get; }

        public int Hash { get; }
    }

    /// <summary>
    /// Builds the map of a snapshot file: every line is handed to Parse with the position it starts
    /// at, and the lines that Parse reads are keyed by their object's Guid.
    /// </summary>
    internal abstract class SnapshotMap : ISnapshotMap
    {
        private readonly Ellavan.Common.Services.IO.PositionableStreamReader stream;

        protected SnapshotMap(Ellavan.Common.Services.IO.PositionableStreamReader stream)
        {
            this.stream = stream;
        }

        protected abstract SnapshotMapData Parse(string line, long position);

        public System.Collections.Generic.IDictionary<Guid, SnapshotMapData> CreateMap()
        {
            var map = new System.Collections.Generic.Dictionary<Guid, SnapshotMapData>();
            stream.Position = 0;
            while (true)
            {
                long position = stream.Position;
                string line = stream.ReadLine();
                if (line == null)
                    break;
                var data = Parse(line, position);
                if (data != null)
                    map[data.Guid] = data;
            }

            return map;
        }
    }

    /// <summary>
    /// The first line of a snapshot file: the version of the snapshot format.
    /// </summary>
    public class SnapshotHeader
    {
        public int Version { get; set; }
    }
}
