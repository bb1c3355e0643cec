/*
 * Immutable pairing of a database item id and a segment id with the snapshot they belong to.
 * SegmentName is read through the snapshot on each access, so it needs a non-null snapshot.
 */
using Ellavan.O365.Teams.Snapshots;

namespace Ellavan.O365.Teams.SIT.Management
{
    public class DbSegment
    {
        private readonly int _dbItemId;
        private readonly int _segmentId;
        private readonly SitSnapshot _snapshot;

        public DbSegment(int dbItemId, int segmentId, SitSnapshot snapshot)
        {
            _dbItemId = dbItemId;
            _segmentId = segmentId;
            _snapshot = snapshot;
        }

        public int DbItemId
        {
            get
            {
                return _dbItemId;
            }
        }

        public int SegmentId
        {
            get
            {
                return _segmentId;
            }
        }

        public string SegmentName
        {
            get
            {
                return Snapshot.SegmentName;
            }
        }

        public SitSnapshot Snapshot
        {
            get
            {
                return _snapshot;
            }
        }
    }
}
