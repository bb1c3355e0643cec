/*
 * One node of a nested-set tree: every descendant's Left and Right lie strictly between this
 * node's Left and Right.
 */
namespace Ellavan.ADA.SitProcessing.Snapshot
{
    using System;
    using System.Collections.Generic;

    public class NsGroup
    {
        public NsGroup() { }

        public Guid ObjectGuid { get; set; }

        public int Left { get; set; }

        public int Right { get; set; }

        public int GroupType { get; set; }

        /// <summary>
        /// Left of the nearest node up the path, itself included, whose GroupType is above zero, or
        /// 0 if there is none.
        /// </summary>
        public int LastKnownSecurityDisabledId { get; set; }

        public List<NsGroup> ChildGroups { get; set; } = new List<NsGroup>();

        public List<BasicMember> ChildMembers { get; set; } = new List<BasicMember>();

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
