/*
 * Tracks when the initial synchronization work has finished and raises three one-off events. It
 * keeps three pending sets: container services, UI-state container services and item services.
 * Each set is filled by "created" notifications and drained by "executed" notifications. A private
 * state moves forward only: Created, then CreateContainerServicesHasBeenCreated once the common
 * synchronization reports executed, then Synchronized when the container set empties, then
 * SynchronizeUIStateHasBeenDone when the item set empties. Every public call runs its handler
 * inside an AutoLock over one shared lock policy, and the events are raised inside that scope.
 */
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Manager.Messaging.Handler
{
    /// <summary>
    /// Displays that initial synchronization has been executed
    /// </summary>
    public class InitialContainersServicesStateHandler
    {
        private InitialContainersServcicesState state;
        /// <summary>
        /// Set once the items event fires; Lock then ignores every later call.
        /// </summary>
        private bool done;

        private readonly ILockPolicy lockPolicy;
        /// <summary>
        /// Holds container keys registered while Created and not yet reported executed.
        /// </summary>
        private readonly HashSet<ContainerKey> createContainerServicesNotCreated;
        /// <summary>
        /// Holds UI-state container keys registered while Created and not yet executed.
        /// </summary>
        private readonly HashSet<ContainerKey> synchronizeUIStateContainerServicesNotExecuted;
        /// <summary>
        /// Holds item keys registered before Synchronized and not yet executed.
        /// </summary>
        private readonly HashSet<ItemKey> itemServicesNotExecuted;
        /// <summary>
        /// Makes the UI-state event fire at most once, and makes LockSynchronizeUiState ignore
        /// calls after it has fired.
        /// </summary>
        private bool notifyAllInitialContainersSynchronizeUIStateServicesHasBeenExecuted;

        public InitialContainersServicesStateHandler()
        {
            state = InitialContainersServcicesState.Created;
            done = false;

            lockPolicy = new MonitorResourceLock();
            createContainerServicesNotCreated = new HashSet<ContainerKey>();
            itemServicesNotExecuted = new HashSet<ItemKey>();
            synchronizeUIStateContainerServicesNotExecuted = new HashSet<ContainerKey>();
            notifyAllInitialContainersSynchronizeUIStateServicesHasBeenExecuted = false;
        }

        public event EventHandler NotifyAllInitialContainersServicesHaveBeenExecuted;

        public event EventHandler NotifyAllInitialContainersSynchronizeUIStateServicesHaveBeenExecuted;

        public event EventHandler NotifyAllInitialItemsServicesHaveBeenExecuted;

        public void NotifyContainerSynchronizationServiceHasBeenCreated(ContainerKey containerKey)
        {
            Action action = () => HandleContainerServiceCreated(containerKey);
            Lock(action);
        }

        public void NotifyContainerSynchronizeUIStateServiceHasBeenCreated(ContainerKey containerKey)
        {
            Action action = () => HandleContainerSynchronizeUIStateServiceCreated(containerKey);
            LockSynchronizeUiState(action);
        }

        public void NotifyCommonSynchronizationServiceHasBeenExecuted()
        {
            void action() => Handle();
            Lock(action);
        }

        public void NotifyItemSynchronizationServiceHasBeenCreated(ItemKey itemKey)
        {
            Action action = () => HandleItemServiceCreated(itemKey);
            Lock(action);
        }

        public void NotifyContainerSynchronizationServiceHasBeenExecuted(ContainerKey containerKey)
        {
            Action action = () => HandleContainerServiceExecuted(containerKey);
            Lock(action);
        }

        public void NotifyContainerSynchronizeUIStateServiceHasBeenExecuted(ContainerKey containerKey)
        {
            Action action = () => HandleContainerSynchronizeUIStateServiceExecuted(containerKey);
            LockSynchronizeUiState(action);
        }

        public void NotifyItemSynchronizationServiceHasBeenExecuted(ItemKey itemKey)
        {
            Action action = () => HandleItemServiceExecuted(itemKey);
            Lock(action);
        }

        private void HandleContainerServiceCreated(ContainerKey containerKey)
        {
            // Containers that announce themselves after the common synchronization has run are not
            // waited for.
            if (state == InitialContainersServcicesState.Created)
            {
                createContainerServicesNotCreated.Add(containerKey);
            }
        }

        private void HandleContainerSynchronizeUIStateServiceCreated(ContainerKey containerKey)
        {
            if (state == InitialContainersServcicesState.Created)
            {
                synchronizeUIStateContainerServicesNotExecuted.Add(containerKey);
            }
        }

        /// <summary>
        /// Checks right away, so if every registered container already executed, or none
        /// registered, the containers event fires here. Example: A and B register, then A executes,
        /// then common runs; the set is still {B}, so nothing fires until B executes.
        /// </summary>
        private void Handle()
        {
            if (state == InitialContainersServcicesState.Created)
            {
                state = InitialContainersServcicesState.CreateContainerServicesHasBeenCreated;
                TryNotifyAllInitialContainersServicesHaveBeenExecuted();
            }
        }

        private void HandleItemServiceCreated(ItemKey itemKey)
        {
            // Items are still accepted after the common synchronization, until the containers
            // event moves the state to Synchronized.
            if (state == InitialContainersServcicesState.Created || state == InitialContainersServcicesState.CreateContainerServicesHasBeenCreated)
            {
                itemServicesNotExecuted.Add(itemKey);
            }
        }

        private void HandleContainerSynchronizeUIStateServiceExecuted(ContainerKey containerKey)
        {
            // Removal happens in any state, and removing an unknown key does nothing. A service
            // that executes before the final check is therefore already counted.
            synchronizeUIStateContainerServicesNotExecuted.Remove(containerKey);
            // Before Synchronized this is only bookkeeping. The check is repeated when the
            // containers event fires.
            if (state == InitialContainersServcicesState.Synchronized || state == InitialContainersServcicesState.SynchronizeUIStateHasBeenDone)
            {
                TryNotifyAllInitialContainersSynchronizeUIStateServicesHaveBeenExecuted();
            }
        }

        private void HandleContainerServiceExecuted(ContainerKey containerKey)
        {
            createContainerServicesNotCreated.Remove(containerKey);
            if (state == InitialContainersServcicesState.CreateContainerServicesHasBeenCreated)
            {
                TryNotifyAllInitialContainersServicesHaveBeenExecuted();
            }
        }

        private void HandleItemServiceExecuted(ItemKey itemKey)
        {
            itemServicesNotExecuted.Remove(itemKey);
            // Before Synchronized the item check is left to
            // TryNotifyAllInitialContainersServicesHaveBeenExecuted.
            if (state == InitialContainersServcicesState.Synchronized)
            {
                TryNotifyAllInitialItemsServicesHaveBeenExecuted();
            }
        }

        private void TryNotifyAllInitialContainersServicesHaveBeenExecuted()
        {
            if (createContainerServicesNotCreated.IsEmpty())
            {
                // Handlers run while the state is still CreateContainerServicesHasBeenCreated. The
                // state changes only after they return.
                NotifyAllInitialContainersServicesHaveBeenExecuted?.Invoke(this, EventArgs.Empty);
                state = InitialContainersServcicesState.Synchronized;
                // Both follow-up events can fire in this same call if their sets are already
                // empty.
                TryNotifyAllInitialContainersSynchronizeUIStateServicesHaveBeenExecuted();
                TryNotifyAllInitialItemsServicesHaveBeenExecuted();
            }
        }

        private void TryNotifyAllInitialContainersSynchronizeUIStateServicesHaveBeenExecuted()
        {
            // The set may be empty while the flag is still false. This happens when the UI-state
            // services finished before Synchronized, so the event fires here.
            if (synchronizeUIStateContainerServicesNotExecuted.IsEmpty() && notifyAllInitialContainersSynchronizeUIStateServicesHasBeenExecuted == false)
            {
                NotifyAllInitialContainersSynchronizeUIStateServicesHaveBeenExecuted?.Invoke(this, EventArgs.Empty);
                notifyAllInitialContainersSynchronizeUIStateServicesHasBeenExecuted = true;
            }
        }

        private void TryNotifyAllInitialItemsServicesHaveBeenExecuted()
        {
            if (itemServicesNotExecuted.IsEmpty())
            {
                NotifyAllInitialItemsServicesHaveBeenExecuted?.Invoke(this, EventArgs.Empty);
                // After this, Lock skips all item and container calls. UI-state calls still pass
                // through LockSynchronizeUiState until that event has fired.
                state = InitialContainersServcicesState.SynchronizeUIStateHasBeenDone;
                done = true;
            }
        }

        private void Lock(Action action)
        {
            // The done flag is read before the lock is taken.
            if (!done)
            {
                using (new AutoLock(lockPolicy))
                {
                    action();
                }
            }
        }

        private void LockSynchronizeUiState(Action action)
        {
            // Gated by its own flag rather than done, so the UI-state tracking can outlive the
            // item tracking.
            if (!notifyAllInitialContainersSynchronizeUIStateServicesHasBeenExecuted)
            {
                using (new AutoLock(lockPolicy))
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Values only ever increase. The handlers compare against them to decide which sets may
        /// still grow.
        /// </summary>
        private enum InitialContainersServcicesState
        {
            Created = 1,
            CreateContainerServicesHasBeenCreated = 2,
            Synchronized = 3,
            SynchronizeUIStateHasBeenDone = 4
        }
    }
}
