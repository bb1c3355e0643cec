/*
 * Combines one item's AzureAD and SPO snapshot fragments into a single read-only view.
 */
using System;
using System.Linq;

namespace Ellavan.O365.Teams.Snapshots.Sessions
{
    public class SitItemSession
    {
        private readonly string _itemId;

        private readonly DateTime _snapshotTime;

        private readonly SessionState _state;
        private readonly SitSessionFragment _azureAdSession;
        private readonly SitSessionFragment _spoSession;

        public SitItemSession(string itemId, SitSessionFragment azureAdSession, SitSessionFragment spoSession)
        {
            _itemId = itemId;
            _azureAdSession = azureAdSession;
            _spoSession = spoSession;

            // Takes whichever state has the larger underlying enum value and the later of the two
            // snapshot times; for example, 10:00 and 11:00 give 11:00. Both fragments must be
            // non-null.
            _state = (SessionState) Math.Max((int)azureAdSession.State, (int)spoSession.State);
            _snapshotTime = new[] { azureAdSession.SnapshotTime, spoSession.SnapshotTime }.Max();
        }

        public string ItemId => _itemId;

        public DateTime SnapshotTime => _snapshotTime;

        public SessionState State => _state;

        public SitSessionFragment AzureAdSession => _azureAdSession;

        public SitSessionFragment SPOSession => _spoSession;
    }
}
