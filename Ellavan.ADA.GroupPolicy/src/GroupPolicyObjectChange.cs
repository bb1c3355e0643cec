/*
 * Holds one recorded change to a group policy object: its policy GUID and change type, the IChange
 * items, the subjects, the directory container, the version, two synchronisation flags, and a
 * ChangeId tied to a Security Log event. GroupPolicyObjectFilter returns true for a change that
 * lacks subjects or items or has either flag unset, and false otherwise.
 * GroupPolicyObjectIdComparer orders changes by the ObjectId of their ActiveDirectoryChange.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Represents a GroupPolicy object
    /// </summary>
    public class GroupPolicyObjectChange
    {
        private Guid guid;
        private ChangeType changeType;
        /// <summary>
        /// The collections, container and version are created with the object, so these getters
        /// never return null and callers fill them in place.
        /// </summary>
        private System.Collections.Generic.List<IChange> changes = new System.Collections.Generic.List<IChange>();
        private List<Subject> subjects = new List<Subject>();
        private GpContainer activeDirectoryChange = new GpContainer();
        private GroupPolicyVersion groupPolicyVersion = new GroupPolicyVersion();
        private bool policySynchronized;
        private bool eventSynchronized;
        private Guid changeId;

        public GroupPolicyObjectChange() { }

        public IList<IChange> Items
        {
            get { return changes; }
            set 
            { 
                // The setter copies into the existing list instead of replacing it, so a reference
                // obtained earlier from Items stays current. Assigning null just clears the list.
                changes.Clear();
                if( value != null )
                {
                    changes.AddRange( value );
                }
            }
        }

        public IList<Subject> Subject
        {
            get { return subjects; }
        }

        public GpContainer ActiveDirectoryChange
        {
            get { return activeDirectoryChange; }
        }

        public Guid PolicyId
        {
            get { return guid; }
            set { guid = value; }
        }


        public ChangeType ChangeType
        {
            get { return changeType; }
            set { changeType = value; }
        }

        public GroupPolicyVersion VersionNumber
        {
            get { return groupPolicyVersion; }
        }

        /// <summary>
        /// Gets a value indicating whether the policy has been synchronized
        /// </summary>
        public bool PolicySynchronized
        {
            get { return policySynchronized; }
            set { policySynchronized = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the event(this change) has been synchronized
        /// </summary>
        public bool EventSynchronized
        {
            get { return eventSynchronized; }
            set { eventSynchronized = value; }
        }

        /// <summary>
        /// Gets or sets a value representing ChangeId that maps to an event in Security Log
        /// </summary>
        public Guid ChangeId
        {
            get { return changeId; }
            set { changeId = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("PolicyId: {0}", PolicyId));
            sb.AppendLine(string.Format("ChangeType: {0}", ChangeType));
            // Only the id, change type and container are written. Items, subjects and flags are
            // left out.
            sb.AppendLine(string.Format("ActiveDirectoryChange: {0}", ActiveDirectoryChange));
            return sb.ToString();

        }
    }

    internal class GroupPolicyObjectFilter : IFilter<GroupPolicyObjectChange>
    {
        public bool Filter(GroupPolicyObjectChange subject)
        {
            // Any one of these four conditions yields true, and only a change meeting none of them
            // yields false.
            if (subject.Subject.Count <= 0
                || subject.Items.Count <= 0
                || subject.PolicySynchronized == false
                || subject.EventSynchronized == false)
                return true;

            return false;
        }
    }

    internal class GroupPolicyObjectIdComparer : IComparer<GroupPolicyObjectChange>
    {
        public int Compare(GroupPolicyObjectChange left, GroupPolicyObjectChange right)
        {
            // ActiveDirectoryChange is initialised in its field, so only ObjectId's own CompareTo
            // decides the order.
            return left.ActiveDirectoryChange.ObjectId.CompareTo(right.ActiveDirectoryChange.ObjectId);
        }
    }
}
