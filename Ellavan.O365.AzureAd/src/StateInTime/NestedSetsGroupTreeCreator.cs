/*
 * Converts a BasicGroup hierarchy into an NsGroup tree numbered as nested sets. One position
 * counter is passed by ref through the depth-first recursion. It grows by the gap on entering each
 * group to give its Left, and again on leaving to give its Right, so descendants fall strictly
 * between their ancestor's bounds. Each path keeps its own set of ancestor GUIDs to cut membership
 * loops.
 */
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.StateInTime
{
    public class NestedSetsGroupTreeCreator
    {
        #region Fields

        private readonly int _gap;

        #endregion

        #region Constructors

        public NestedSetsGroupTreeCreator(int gap = 1)
        {
            _gap = gap;
        }

        #endregion

        #region Public members

        public NsGroup CreateTree(BasicGroup group)
        {
            NsGroup root = Convert(group);

            // With gap 1 and a root holding one leaf child, the root gets Left 1, the child gets
            // Left 2 and Right 3, and the root gets Right 4.
            int position = _gap;

            root.Left = position;

            if (root.GroupType > 0)
            {
                root.LastKnownSecurityDisabledId = root.Left;
            }

            foreach (BasicGroup gr in group.ChildGroups)
            {
                // A fresh set holding only the root is made for each child, so siblings never
                // block each other; a child carrying the root's own GUID is skipped.
                HashSet<Guid> set = new HashSet<Guid>{group.ObjectGuid};

                if (set.Add(gr.ObjectGuid))
                {
                    NsGroup child = CreateGroupStep(gr, root, set, ref position);

                    root.ChildGroups.Add(child);
                }
            }

            position += _gap;
            root.Right = position;

            return root;
        }

        #endregion

        #region Private members

        /// <summary>
        /// The child takes its parent's LastKnownSecurityDisabledId unless its own GroupType is
        /// positive. The processed set holds only ancestors, so a group reached by two paths is
        /// converted twice.
        /// </summary>
        private NsGroup CreateGroupStep(BasicGroup group, NsGroup parent, HashSet<Guid> processed, ref int position)
        {
            NsGroup nsGroup = Convert(group);

            position += _gap;

            nsGroup.Left = position;
            nsGroup.LastKnownSecurityDisabledId = parent.LastKnownSecurityDisabledId;
            if (nsGroup.GroupType > 0)
            {
                nsGroup.LastKnownSecurityDisabledId = nsGroup.Left;
            }

            foreach (BasicGroup gr in group.ChildGroups)
            {
                HashSet<Guid> set = new HashSet<Guid>(processed);

                Guid key = gr.ObjectGuid;

                if (set.Add(key))
                {
                    NsGroup child = CreateGroupStep(gr, nsGroup, set, ref position);

                    nsGroup.ChildGroups.Add(child);
                }
            }

            position += _gap;
            nsGroup.Right = position;

            return nsGroup;
        }

        /// <summary>
        /// Properties are copied key by key, while ChildMembers is assigned by reference, so both
        /// groups share that list.
        /// </summary>
        private static NsGroup Convert(BasicGroup basicGroup)
        {
            NsGroup group = new NsGroup();

            group.ObjectGuid = basicGroup.ObjectGuid;
            foreach (KeyValuePair<string, string> current in basicGroup.Properties)
            {
                group.Properties[current.Key] = current.Value;
            }
            group.ChildMembers = basicGroup.ChildMembers;
            group.GroupType = basicGroup.GroupType;

            return group;
        }

        #endregion
    }
}
