/*
 * Attaches the subjects of audit log entries to the group policy object changes they concern. The
 * handler is built once over a set of changes, indexed through a searcher with
 * GroupPolicyObjectIdComparer. ProcessEvent is then called for each log entry. It ignores entries
 * whose event id is not one of the two accepted ones, finds changes matching the entry's object
 * guid, and adds a subject to each candidate whose change type equals the entry's m_ct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Data;
using Ellavan.ADA.Common.EventAnalysis;

namespace Ellavan.ADA.GroupPolicy
{
    #region GroupPolicyEventHandler

    internal class GroupPolicyEventHandler : IEventEntryHandler
    {
        #region Fields

        private readonly BinarySearcher<GroupPolicyObjectChange> bsc;

        #endregion

        #region Constructors

        public GroupPolicyEventHandler( IEnumerable<GroupPolicyObjectChange> oclChanges )
        {
            bsc = new BinarySearcher<GroupPolicyObjectChange>( oclChanges, new GroupPolicyObjectIdComparer() );
        }

        #endregion

        #region IEventEntryHandler Members

        public void ProcessEvent( ELEntry entry )
        {
            if ( !IsGroupPolicyChangeEvent( entry ) )
            {
                return;
            }

            GroupPolicyObjectChange change = default( GroupPolicyObjectChange );

            IEnumerable<GroupPolicyObjectChange> candidates = GetChangeCandidates( entry );

            // Every candidate that is not yet event-synchronized can receive a subject from the
            // same entry, so one event may mark several changes.
            if ( candidates.Count() > 0 )
            {
                foreach ( GroupPolicyObjectChange candidate in candidates )
                {
                    change = candidate;

                    if ( change.EventSynchronized )
                    {
                        continue;
                    }

                    if ( change.ChangeType == entry.m_ct )
                    {
                        if (change.ChangeType == ChangeType.Added || change.ChangeType == ChangeType.Removed)
                        {
                            change.Subject.Add( WorkstationHelper.CreateSubject( entry ) );
                        }

                        else if (change.ChangeType == ChangeType.Modified && IsAttributeModificationContainsProps(change, entry))
                        {
                            change.Subject.Add(WorkstationHelper.CreateSubject(entry));
                        }
                    }
                }
            }
        }

        private static bool IsGroupPolicyChangeEvent( ELEntry entry )
        {
            if ( entry.m_eventid == 4662 ||
                 entry.m_eventid == 566 )
            {
                return true;
            }

            return false;
        }

        private IEnumerable<GroupPolicyObjectChange> GetChangeCandidates( ELEntry entry )
        {
            // This probe carries only the entry's object guid and serves as the search key.
            GroupPolicyObjectChange changeToSearch = new GroupPolicyObjectChange();
            changeToSearch.ActiveDirectoryChange.ObjectId = entry.ObjectGuid;

            return this.bsc.Search( changeToSearch );
        }

        private static bool IsAttributeModificationContainsProps( GroupPolicyObjectChange change, ELEntry entry )
        {
            // FirstOrDefault gives null when no property matches, so the result is false; a
            // matching empty string also gives false.
            return !string.IsNullOrEmpty( entry.m_props.FirstOrDefault( x => change.ActiveDirectoryChange.AttributeName.EqualsCaseInsensitive( x ) ) );
        }

        #endregion
    }

    #endregion
}
