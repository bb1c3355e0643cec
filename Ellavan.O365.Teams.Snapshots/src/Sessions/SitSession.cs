/*
 * Gathers the per-item sessions of one run together with the time of the last upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Teams.Snapshots.Sessions
{
    public class SitSession
    {
        private readonly ICollection<SitItemSession> _itemSessions;

        private readonly DateTime _lastUploadTime;
        private readonly DateTime _waitSyncTime;
        private readonly SessionState _state;


        public SitSession(DateTime lastUploadTime, IEnumerable<SitItemSession> itemSessions)
        {
            // The item sequence is enumerated once here, so a lazy query from SitSessionsStorage
            // performs its file lookups at this point.
            _itemSessions = itemSessions.ToList();

            _lastUploadTime = lastUploadTime;
            // With no items, State and SnapshotTime keep their default values. Otherwise they are
            // the largest state and the latest snapshot time over all items.
            if (SessionsPerItem.Any())
            {
                _state = SessionsPerItem.Max(s => s.State);
                _waitSyncTime = SessionsPerItem.Max(s => s.SnapshotTime);
            }
        }

        public ICollection<SitItemSession> SessionsPerItem => _itemSessions;

        public DateTime LastUploadTime => _lastUploadTime;

        public DateTime SnapshotTime => _waitSyncTime;

        public SessionState State => _state;
    }
}
