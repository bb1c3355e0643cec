/*
 * Holds one item's saved baseline times; XmlSerializer writes and reads it through its public
 * settable properties.
 */
using System;

namespace Ellavan.O365.Teams.Snapshots.Sessions
{
    public class ZeroSessionInfo
    {
        public string ItemId { get; set; }

        public DateTime AzureADSession { get; set; }

        public DateTime SPOSession { get; set; }
    }
}
