using Ellavan.Common.Services;

namespace Ellavan.ADA.SitProcessing.Snapshot
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Directory group as read for a snapshot, before it is numbered into a nested-set tree.
    /// </summary>
    public class BasicGroup : ICloneable<BasicGroup>
    {
        public BasicGroup() { }

        /// <summary>
        /// Guid to refer to by members and child groups
        /// </summary>
        public Guid ObjectGuid { get; set; }

        /// <summary>
        /// Sid converted to bytes group was baseliend with
        /// </summary>
        public string SidInversedBytes { get; set; }

        public int GroupType { get; set; }

        /// <summary>
        /// Other groups this group is a member of
        /// </summary>
        public List<BasicGroup> ChildGroups { get; set; } = new List<BasicGroup>();

        /// <summary>
        /// Members that belong to this group
        /// </summary>
        public List<BasicMember> ChildMembers { get; set; } = new List<BasicMember>();

        /// <summary>
        /// Group properties.
        /// Only contains properties defined in SITs
        /// </summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public BasicGroup Clone()
        {
            var group = new BasicGroup
            {
                ObjectGuid = ObjectGuid,
                SidInversedBytes = SidInversedBytes,
                GroupType = GroupType
            };
            // The clone gets new lists and a new dictionary, but the child groups and members in
            // them are the same instances as in this group.
            group.ChildGroups.AddRange(ChildGroups);
            group.ChildMembers.AddRange(ChildMembers);
            // Add throws on a duplicate key, which cannot occur here because the source is itself
            // a dictionary.
            foreach (var keyValuePair in Properties)
                group.Properties.Add(keyValuePair.Key, keyValuePair.Value);
            return group;
        }
    }
}
