/*
 * Pairs group policy changes from ACL files with changes from audit data that share a policy id.
 * For each audit change, the matching ACL changes are looked up through a searcher keyed by
 * GroupPolicyIdComparer and handed to MatchInternal. That method keeps the ACL changes and uses
 * any notification-attribute change among them to decide whether the audit change is kept as well
 * or only receives its version numbers. An audit change with no matching ACL change adds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Data;
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.GroupPolicy
{
    #region GroupPolicyChangedObjectsSynchronizer

    internal class GroupPolicyChangedObjectsSynchronizer
    {
        #region Methods

        public IList<GroupPolicyObjectChange> Synchronize( IEnumerable<GroupPolicyObjectChange> aclFileChanges, IEnumerable<GroupPolicyObjectChange> auditChanges )
        {
            // Both inputs are copied into lists here, so each sequence is enumerated only once.
            List<GroupPolicyObjectChange> searchingChanges = new List<GroupPolicyObjectChange>( aclFileChanges );
            List<GroupPolicyObjectChange> leadingChanges = new List<GroupPolicyObjectChange>( auditChanges );

            List<GroupPolicyObjectChange> result = new List<GroupPolicyObjectChange>();

            BinarySearcher<GroupPolicyObjectChange> bsc = new BinarySearcher<GroupPolicyObjectChange>( searchingChanges, new GroupPolicyIdComparer() );

            // Because the loop walks backwards, the result lists matches for the last audit change
            // first.
            for ( int i = leadingChanges.Count - 1; i >= 0; i-- )
            {
                GroupPolicyObjectChange auditChange = leadingChanges[ i ];

                IEnumerable<GroupPolicyObjectChange> aclChanges = bsc.Search( auditChange );
                if ( aclChanges.Count() > 0 )
                {
                    result.AddRange( MatchInternal( auditChange, aclChanges ) );
                }
            }

            return result;
        }

        /// <summary>
        /// Here searchingChange is the audit change and leadingChanges are its matching ACL
        /// changes. Each ACL change that is not on the notification attribute goes straight into
        /// the result. If several are on that attribute, the last one seen decides. A synchronized
        /// notification change adds the audit change after the ACL changes. An unsynchronized one
        /// only copies its revisions into the audit change. With no notification change, the audit
        /// change is dropped.
        /// </summary>
        private static List<GroupPolicyObjectChange> MatchInternal( GroupPolicyObjectChange searchingChange, IEnumerable<GroupPolicyObjectChange> leadingChanges )
        {
            List<GroupPolicyObjectChange> result = new List<GroupPolicyObjectChange>();
            GroupPolicyObjectChange notificationAttributeChange = null;

            foreach ( GroupPolicyObjectChange leadingChange in leadingChanges )
            {
                if ( leadingChange.ActiveDirectoryChange.AttributeName.EqualsCaseInsensitive( DirectoryChange.NotificationAttributeName ) )
                {
                    notificationAttributeChange = leadingChange;
                    continue;
                }

                result.Add( leadingChange );
            }

            if ( notificationAttributeChange != null )
            {
                if ( notificationAttributeChange.PolicySynchronized )
                {
                    result.Add( searchingChange );
                }
                else
                {
                    MergeVersionNumbers( notificationAttributeChange, searchingChange );
                }
            }

            return result;
        }

        /// <summary>
        /// Writes both revisions into to's VersionNumber and returns to itself, so the caller's
        /// object is changed in place.
        /// </summary>
        private static GroupPolicyObjectChange MergeVersionNumbers( GroupPolicyObjectChange from, GroupPolicyObjectChange to )
        {
            GroupPolicyObjectChange result = to;

            result.VersionNumber.ComputerRevision = from.VersionNumber.ComputerRevision;
            result.VersionNumber.UserRevision = from.VersionNumber.UserRevision;

            return result;
        }

        #endregion
    }

    #endregion
}
