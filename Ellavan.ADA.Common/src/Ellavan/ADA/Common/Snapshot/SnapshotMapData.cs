/*
 * Serializable, read-only record of a Guid, a hash and a long position; it is built from the
 * Guid's string form.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Snapshot
{
    [Serializable]
    public class SnapshotMapData
    {
        private Guid guid;
        private int hash;
        private long position;

        public SnapshotMapData(string guid, int hash, long position)
        {
            // new Guid(string) throws on a null or badly formatted string, so no object is
            // created.
            this.guid = new Guid(guid);
            this.hash = hash;
            this.position = position;
        }

        public Guid Guid
        {
            get { return this.guid; }
        }

        public long Position
        {
            get { return this.position; }
        }

        public int Hash
        {
            get { return this.hash; }
        }
    }
}
