/*
 * Holds a group read from a snapshot: its object id, SID string, group type, nested groups, direct
 * members and any further snapshot properties as name/value strings, and can make a copy of
 * itself.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class BasicGroup : ICloneable<BasicGroup>
    {
        public Guid ObjectGuid { get; set; }
        public string SidInversedBytes { get; set; }
        public int GroupType { get; set; }

        public List<BasicGroup> ChildGroups { get; set; } = new List<BasicGroup>();
        public List<BasicMember> ChildMembers { get; set; } = new List<BasicMember>();

        /// <summary>
        /// It will contain all other properties from snapshot.
        /// </summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public BasicGroup Clone()
        {
            var result = new BasicGroup()
            {
                ObjectGuid = ObjectGuid,
                SidInversedBytes = SidInversedBytes,
                GroupType = GroupType
            };

            // Clone is shallow for children: the new lists hold the same BasicGroup and
            // BasicMember instances, so editing a child through the copy also changes it in the
            // source.
            result.ChildGroups.AddRange(ChildGroups);

            result.ChildMembers.AddRange(ChildMembers);

            foreach (var p in Properties)
            {
                result.Properties.Add(p.Key, p.Value);
            }

            return result;
        }

    }
}
