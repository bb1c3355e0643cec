/*
 * Holds the time and state of one snapshot part for one item.
 */
using System;

namespace Ellavan.O365.Teams.Snapshots.Sessions
{
    public class SitSessionFragment
    {
        public DateTime SnapshotTime { get; set; }

        public SessionState State { get; set; }

        /// <summary>
        /// A single shared instance, with a default time, returned for every missing snapshot.
        /// </summary>
        public static SitSessionFragment Empty = new SitSessionFragment { State = SessionState.Empty };
    }
}
