using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Snapshot entry for one member of a group; anything beyond the guid and type goes into
    /// Properties.
    /// </summary>
    public class BasicMember
    {
        public Guid ObjectGuid { get; set; }
        public string ObjectType { get; set; }

        /// <summary>
        /// It will contain all other properties from snapshot.
        /// </summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
