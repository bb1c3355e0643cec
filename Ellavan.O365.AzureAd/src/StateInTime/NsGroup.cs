/*
 * A node of the nested-set group tree: Left and Right bound its descendants' numbers, and the
 * child lists start empty so they can be filled directly.
 */
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class NsGroup
    {
        #region Fields

        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        #endregion

        #region Properties

        public Guid ObjectGuid { get; set; }

        public int Left { get; set; }

        public int Right { get; set; }

        public int GroupType { get; set; }

        /// <summary>
        /// Holds the Left of the nearest group on the path, itself included, whose GroupType is
        /// positive; it is 0 if there is none.
        /// </summary>
        public int LastKnownSecurityDisabledId { get; set; }

        public List<NsGroup> ChildGroups { get; set; } = new List<NsGroup>();

        public List<BasicMember> ChildMembers { get; set; } = new List<BasicMember>();

        public Dictionary<string, string> Properties => _properties;

        #endregion
    }
}
