namespace Ellavan.ADA.SitProcessing.Snapshot
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Leaf entry of a group; it gets no nested-set numbers and is carried over as is into the
    /// tree.
    /// </summary>
    public class BasicMember
    {
        public BasicMember() { }

        /// <summary>
        /// Id used by others to reference member
        /// </summary>
        public Guid ObjectGuid { get; set; }

        /// <summary>
        /// GroupPolicyContainer, computer, user, group etc.
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// Member properties.
        /// Only contains properties defined in SITs
        /// </summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
