/*
 * Works out which site collection groups have no members. Each group seen adds its id to a
 * candidate set. Each membership removes its group id from that set and records the id, so groups
 * and memberships can arrive in either order. Calculate returns the current size of the candidate
 * set. Dispose hands the remaining ids to the consumer once, disposes that consumer, and makes
 * every later Put or Calculate throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.MetricCalculator.EmptyGroups
{
    internal class EmptyGroupsCalculator : IEmptyGroupsCalculator
    {
        private readonly HashSet<int> emptyGroups = new HashSet<int>();
        /// <summary>
        /// Ids of groups that have at least one membership, kept so that a group put after its
        /// membership is not counted as empty.
        /// </summary>
        private readonly HashSet<int> visitedGroups = new HashSet<int>();

        private readonly IDisposableConsumer<int> emptyGroupsConsumer;
        private bool disposed;

        public EmptyGroupsCalculator(IDisposableConsumer<int> emptyGroupsConsumer)
            :this()
        {
            this.emptyGroupsConsumer = Throw.IfNullElseReturn(emptyGroupsConsumer, nameof(emptyGroupsConsumer));
        }

        private EmptyGroupsCalculator()
        {
        }

        public int Calculate()
        {
            CheckDisposed();
            return emptyGroups.Count;
        }

        public void Put(SPGroup group)
        {
            CheckDisposed();
            VisitGroup(group.Id);
        }

        public void Put(IEnumerable<SPGroup> groups)
        {
            CheckDisposed();
            foreach (SPGroup group in groups)
            {
                VisitGroup(group.Id);
            }
        }

        public void Put(SPGroupMembership membership)
        {
            CheckDisposed();
            NotEmptyGroup(membership.SpGroupId);
        }

        public void Put(IEnumerable<SPGroupMembership> memberships)
        {
            CheckDisposed();
            foreach (SPGroupMembership membership in memberships)
            {
                NotEmptyGroup(membership.SpGroupId);
            }
        }

        /// <summary>
        /// Lost from the file; written from FlushMetrics and ConsumerDispose: the empty group ids
        /// go to the writer once, then the writer is disposed and the calculator refuses more.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            FlushMetrics();
            ConsumerDispose();
            // This flag is set only after both the flush and the consumer disposal return, so if
            // either throws, a later Dispose runs them again.
            disposed = true;
        }

        private void FlushMetrics()
        {
            emptyGroupsConsumer.Put(emptyGroups);
        }

        private void ConsumerDispose()
        {
            ((IDisposable) emptyGroupsConsumer).Dispose();
        }

        /// <summary>
        /// Example: a membership for group 7 that arrives first puts 7 in visitedGroups, so a later
        /// Put of group 7 adds nothing. If group 7 comes first, it is added here and then removed
        /// when its membership arrives.
        /// </summary>
        private void VisitGroup(int groupId)
        {
            if (!visitedGroups.Contains(groupId))
            {
                emptyGroups.Add(groupId);
            }
        }

        /// <summary>
        /// Memberships for ids never put as groups are still recorded, which only affects groups
        /// put later.
        /// </summary>
        private void NotEmptyGroup(int groupId)
        {
            if (emptyGroups.Contains(groupId))
            {
                emptyGroups.Remove(groupId);
            }

            visitedGroups.Add(groupId);
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
    }
}
