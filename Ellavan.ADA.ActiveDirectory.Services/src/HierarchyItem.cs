// Written from its callers (069 NodeFlattener, SnapshotBulkCopyManager), which import this
// namespace for it: the flattened-tree item and its numbering row were lost from this assembly.
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    /// <summary>
    /// One node of a flattened tree: its object and the rows that number it. The uploader stamps
    /// the dataset, session and property ids on it.
    /// </summary>
    public class HierarchyItem
    {
        private readonly List<EntryRow> rows = new List<EntryRow>();

        public int Id { get; set; }

        public int SessionId { get; set; }

        public int DefSessionid { get; set; }

        public int RootType { get; set; }

        public Guid ObjectGuid { get; set; }

        public string ObjectType { get; set; }

        public IList<EntryRow> Childs
        {
            get { return this.rows; }
        }

        public IList<EntryRow> GetRows()
        {
            return this.rows;
        }

        public void SetGuid(Guid value)
        {
            this.ObjectGuid = value;
        }

        public void SetType(string value)
        {
            this.ObjectType = value;
        }
    }

    /// <summary>
    /// Nested-set numbering of a node: Id is its start position, ValueLength the distance to its
    /// end (its descendants lie strictly inside), ValueOrder the start again when the node lies
    /// in a sealed subtree, else 0.
    /// </summary>
    public class EntryRow
    {
        public long Id { get; private set; }

        public long ValueLength { get; private set; }

        public long ValueOrder { get; private set; }

        public void SetStart(long position)
        {
            this.Id = position;
        }

        public void SetSealedStart(long position)
        {
            this.ValueOrder = position;
        }

        public void SetEnd(long position)
        {
            this.ValueLength = position - this.Id;
        }
    }
}
