/*
 * Filters and splits role assignments. An assignment whose LevelId is not a key of the level map
 * is dropped and reported through an event. Otherwise it goes to the mapped consumer when its
 * PrincipalId is in the non-orphaned set, and to the unmapped consumer if not. Both downstream
 * consumers are disposed with this instance, and any Put after disposal throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Adapter.MenuConstants;
using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;

namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
    internal class RoleAssignmentConsumerCompositor : IDisposableConsumer<CollectPrincipalPermission>
    {
        #region Constructors

        public RoleAssignmentConsumerCompositor(HashSet<int> nonOrphaned,
            IDictionary<int, int> levelMap,
            IDisposableConsumer<CollectPrincipalPermission> unmappedConsumer,
            IDisposableConsumer<CollectPrincipalPermission> mappedConsumer)
        {
            // Only membership in the set and the map's keys are consulted; the map's values are
            // never read in this class.
            this.nonOrphaned = Throw.IfNullElseReturn(nonOrphaned, Constants.PositiveNumberPrincipals);
            this.levelMap = Throw.IfNullElseReturn(levelMap, Constants.LevelMap);
            this.mappedConsumer = Throw.IfNullElseReturn(mappedConsumer, Constants.MappedConsumer);
            this.unmappedConsumer = Throw.IfNullElseReturn(unmappedConsumer, Constants.UnmappedConsumer);
        }

        #endregion

        #region Public events

        /// <summary>
        /// Raised synchronously, once per dropped assignment, with that item as the payload; with
        /// no subscribers the item is dropped silently.
        /// </summary>
        public event EventHandler<EventArgs<CollectPrincipalPermission>> RoleAssigmentWithUnregisteredLevelIdHasBeenOmitted;

        #endregion

        #region Public methods

        public void Put(CollectPrincipalPermission item)
        {
            this.ValidateNotDisposed();
            this.SafelyPut(item);
        }

        /// <summary>
        /// Disposal is checked once before the loop; a null sequence throws from the foreach.
        /// </summary>
        public void Put(IEnumerable<CollectPrincipalPermission> items)
        {
            this.ValidateNotDisposed();
            foreach (CollectPrincipalPermission item in items)
            {
                this.SafelyPut(item);
            }
        }

        #endregion

        #region Private methods

        private void SafelyPut(CollectPrincipalPermission item)
        {
            // The level check runs first, so an unknown level drops the item even for a
            // non-orphaned principal. Example: LevelId 7 missing from the map raises the event,
            // and neither consumer sees the item.
            if (!this.levelMap.ContainsKey(item.LevelId))
            {
                this.RoleAssigmentWithUnregisteredLevelIdHasBeenOmitted?.Invoke(this, new EventArgs<CollectPrincipalPermission>(item));
                return;
            }

            // Any principal id absent from the set, including ids never collected, is routed to
            // the unmapped consumer.
            if (this.nonOrphaned.Contains(item.PrincipalId))
            {
                this.mappedConsumer.Put(item);
            }
            else
            {
                this.unmappedConsumer.Put(item);
            }
        }

        /// <summary>
        /// Lost from the file; written from DisposeManagedResources and ValidateNotDisposed.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            // isDisposed is set only after both consumers are disposed, so an exception from
            // either leaves the flag false and a later Dispose tries again.
            DisposeManagedResources();
            isDisposed = true;
        }

        private void DisposeManagedResources()
        {
            this.mappedConsumer.Dispose();
            this.unmappedConsumer.Dispose();
        }

        private void ValidateNotDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Private fields

        private readonly HashSet<int> nonOrphaned;
        private readonly IDisposableConsumer<CollectPrincipalPermission> mappedConsumer;
        private readonly IDisposableConsumer<CollectPrincipalPermission> unmappedConsumer;
        private readonly IDictionary<int, int> levelMap;

        /// <summary>
        /// Set at the end of Dispose; both Put overloads check it through ValidateNotDisposed.
        /// </summary>
        private bool isDisposed;

        #endregion
    }
}
