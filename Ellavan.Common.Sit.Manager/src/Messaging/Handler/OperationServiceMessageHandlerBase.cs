/*
 * Keeps operation services in three registries by key kind (common, container and item), each
 * guarded by its own lock policy, and routes their messages to abstract hooks that derived
 * handlers implement. Registering stores the service under its lock, subscribes to the service's
 * OnMessageAvailable event, and then calls the matching Added hook. Unregistering detaches the
 * event first, then removes the entry and calls the Removed hook. Raised events are checked for a
 * key of the expected kind before they reach a Process*OperationServiceMessage method. Protected
 * Force helpers call Force on one registered service, or on every stored service that matches an
 * operation name, while that registry's lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Tracer;
using Message = Ellavan.Common.Sit.OperationService.Messaging.Message;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Manager.Messaging.Handler
{
    /// <summary>
    /// Base class that implements the <see cref="IOperationServiceMessageHandler"/> interface.
    /// Inherit from these class in derive message handlers
    /// </summary>
    public abstract class OperationServiceMessageHandlerBase : IOperationServiceMessageHandler
    {
        /// <summary>
        /// Equality for the item registry: a Guid.Empty Id on either side matches any Id, so a key
        /// without a concrete Id finds a service registered for the same operation, item name and
        /// container.
        /// </summary>
        internal class ItemForceEqualityComparer : IEqualityComparer<ItemOperationKey>
        {
            public bool Equals(ItemOperationKey x, ItemOperationKey y)
            {
                // When either key, its operation name, item key, item name or container is null,
                // the keys count as unequal, even when both arguments are the same instance, so
                // lookups with such a key find nothing.
                if (x == null || y == null || x.OperationName == null || y.OperationName == null || x.ItemKey == null || y.ItemKey == null || x.ItemKey.Name == null || y.ItemKey.Name == null || x.ItemKey.Container == null || y.ItemKey.Container == null)
                    return false;

                // Example: keys (Op, Name, C, Id=A) and (Op, Name, C, Id=Guid.Empty) are equal,
                // but (Op, Name, C, Id=A) and (Op, Name, C, Id=B) are not, although each equals
                // the empty-Id key.
                return x.OperationName.Equals(y.OperationName) && x.ItemKey.Name.Equals(y.ItemKey.Name) && x.ItemKey.Container.Equals(y.ItemKey.Container) && (x.ItemKey.Id.Equals(y.ItemKey.Id) || x.ItemKey.Id == Guid.Empty || y.ItemKey.Id == Guid.Empty);
            }

            /// <summary>
            /// The hash must agree for any two keys that Equals accepts, so it leaves out the Id;
            /// otherwise an empty-Id key would land in a different bucket from the concrete-Id key
            /// it should match.
            /// </summary>
            public int GetHashCode(ItemOperationKey obj)
            {
                // A null key hashes to zero instead of throwing; the null-conditional reads below
                // give null item parts the default string or container hash.
                if (obj == default)
                    return 0;
                // Combines the operation name, item name and container in a multiply-and-add
                // chain, so keys that differ only by Id share one hash value.
                int hashCode = 674604344;
                hashCode = (hashCode + EqualityComparer<string>.Default.GetHashCode(obj.OperationName)) * -1521134295;
                hashCode = (hashCode + EqualityComparer<string>.Default.GetHashCode(obj.ItemKey?.Name)) * -1521134295;
                hashCode = hashCode + EqualityComparer<ContainerKey>.Default.GetHashCode(obj.ItemKey?.Container);
                return hashCode;
            }
        }
        /// <summary>
        /// Holds common services; unlike the item registry it uses the key type's default equality.
        /// </summary>
        private readonly Dictionary<CommonOperationKey, IOperationService> _commonServices;
        private readonly Dictionary<ContainerOperationKey, IOperationService> _containerServices;
        /// <summary>
        /// Built with ItemForceEqualityComparer, so ContainsKey, TryGetValue and Remove all apply
        /// the empty-Id wildcard rule.
        /// </summary>
        private readonly Dictionary<ItemOperationKey, IOperationService> _itemServices;
        /// <summary>
        /// Each registry has its own lock, so work on common, container and item services does not
        /// wait on the other two kinds.
        /// </summary>
        private readonly ILockPolicy _lockPolicyCommonServices;
        private readonly ILockPolicy _lockPolicyContainerServices;
        private readonly ILockPolicy _lockPolicyItemServices;
        /// <summary>
        /// Exposed to derived handlers; the Force helpers use it to log keys that had no registered
        /// service.
        /// </summary>
        protected readonly ITracer tracer;

        /// <summary>
        /// Chains to the private constructor, so the locks and registries exist before the tracer
        /// is checked; a null tracer throws ArgumentNullException.
        /// </summary>
        public OperationServiceMessageHandlerBase(ITracer tracer) : this()
        {
            this.tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
        }

        /// <summary>
        /// Creates each lock policy and registry exactly once; all fields are readonly, so these
        /// instances last as long as the handler.
        /// </summary>
        private OperationServiceMessageHandlerBase()
        {
            _lockPolicyCommonServices = new MonitorResourceLock();
            _lockPolicyContainerServices = new MonitorResourceLock();
            _lockPolicyItemServices = new MonitorResourceLock();
            _commonServices = new();
            _containerServices = new();
            // Only the item registry gets a custom comparer; see ItemForceEqualityComparer for the
            // wildcard Id rule.
            _itemServices = new(new ItemForceEqualityComparer());
        }


        /// <summary>
        /// Checks if if the specified operation service has already exist in the handler's internal storage
        /// </summary>
        /// <param name="operationKey">Operation service key to check for</param>
        /// <returns>True if the specified operation service already exist in the handler's storage</returns>
        public bool CheckIfServiceRegistered(OperationKey operationKey)
        {
            // Type patterns never match null, so a null key falls through the three kind checks to
            // the ArgumentNullException branch; any other OperationKey subtype gets an
            // ArgumentException.
            if (operationKey is CommonOperationKey commonOperationKey)
                return CheckIfServiceRegistered(commonOperationKey);
            else if (operationKey is ContainerOperationKey containerOperationKey)
                return CheckIfServiceRegistered(containerOperationKey);
            else if (operationKey is ItemOperationKey itemOperationKey)
                return CheckIfServiceRegistered(itemOperationKey);
            else if (operationKey == null)
                throw new ArgumentNullException(nameof(operationKey));
            else
                throw new ArgumentException("Unknown IOperationService subclass. Subclass is " + operationKey.GetType().FullName + " implement " + nameof(OperationKey) + ".", nameof(operationKey));
        }

        /// <summary>
        /// Registers the specified operation service in the internal storage
        /// </summary>
        /// <param name="service">Operation service to register</param>
        public void RegisterOperationService(IOperationService service)
        {
            // Rejects a null service or a service without a key, then a key that is already
            // present, then dispatches on key kind. For items, the presence check uses the
            // wildcard comparer, so registering an empty-Id key beside a matching concrete-Id key
            // throws InvalidOperationException.
            if (service?.Key == null)
                throw new ArgumentNullException(nameof(service));
            else if (CheckIfServiceRegistered(service.Key))
                throw new InvalidOperationException(string.Format("Operation Service '{0}' already been registered. Could not register it once more.", service.Key));
            else if (service.Key is CommonOperationKey commonOperationKey)
                RunRegisterCommonService(service, commonOperationKey);
            else if (service.Key is ContainerOperationKey containerOperationKey)
                RunRegisterContainerService(service, containerOperationKey);
            else if (service.Key is ItemOperationKey itemOperationKey)
                RunRegisterItemService(service, itemOperationKey);
            else
                throw new ArgumentException("Unknown IOperationService subclass. Subclass is " + service.Key.GetType().FullName + " implement " + nameof(OperationKey) + ".", nameof(service));
        }

        /// <summary>
        /// Unregisters the specified operation service from the internal storage
        /// </summary>
        /// <param name="service">Operation service to unregister</param>
        public void UnregisterOperationService(IOperationService service)
        {
            // Requires the key to be present, which for item keys means present under the wildcard
            // comparison; otherwise it throws InvalidOperationException before anything is
            // detached.
            if (service?.Key == null)
                throw new ArgumentNullException(nameof(service));
            else if (!CheckIfServiceRegistered(service.Key))
                throw new InvalidOperationException(string.Format("Trying to unregister message handler operation service that was not registered: {0}.", service.Key));
            else if (service.Key is CommonOperationKey commonOperationKey)
                RunUnregisterCommonService(service, commonOperationKey);
            else if (service.Key is ContainerOperationKey containerOperationKey)
                RunUnregisterContainerService(service, containerOperationKey);
            else if (service.Key is ItemOperationKey itemOperationKey)
                RunUnregisterItemService(service, itemOperationKey);
            else
                throw new ArgumentException("Unknown IOperationService subclass. Subclass is " + service.Key.GetType().FullName + " implement " + nameof(OperationKey) + ".", nameof(service));
        }

        /// <summary>
        /// Handles the specified non operation key message
        /// </summary>
        /// <param name="message">Message to process</param>
        public void HandleMessage(Message message) => ProcessNonOperationServiceMessage(message);

        /// <summary>
        /// The string is turned into a CommonOperationKey inside the locked delegate, so the
        /// conversion also runs while the common lock is held.
        /// </summary>
        protected void ForceCommonIfRegistered(string commonOperationName)
        {
            _lockPolicyCommonServices.ExecuteWithLock(() => ForceCommonIdRegisteredUnsafe(commonOperationName.ToCommonOperationKey()));
        }

        protected void ForceCommonIfRegistered(CommonOperationKey commonOperationKey)
        {
            _lockPolicyCommonServices.ExecuteWithLock(() => ForceCommonIdRegisteredUnsafe(commonOperationKey));
        }

        /// <summary>
        /// Must be called with the common lock held. The service's Force runs inside that lock, and
        /// a missing key is logged at debug level and skipped rather than thrown.
        /// </summary>
        private void ForceCommonIdRegisteredUnsafe(CommonOperationKey commonOperationKey)
        {
            if (_commonServices.TryGetValue(commonOperationKey, out var commonOperationService))
            {
                commonOperationService.Force();
            }
            else
            {
                tracer.Decorate(commonOperationKey).Debug("ForceIfRegistered invoked on CommonOperationKey that was not registered, the operation will be omitted.");
            }
        }

        /// <summary>
        /// Converts the name and container into a ContainerOperationKey outside the lock and then
        /// delegates to the key overload.
        /// </summary>
        protected void ForceContainerIfRegistered(string containerOperationName, ContainerKey containerKey) => ForceContainerIfRegistered(containerOperationName.ToContainerOperationKey(containerKey));

        /// <summary>
        /// Looks up and forces the service while the container lock is held.
        /// </summary>
        protected void ForceContainerIfRegistered(ContainerOperationKey containerOperationKey)
        {
            _lockPolicyContainerServices.ExecuteWithLock(() => ForceContainerIdRegisteredUnsafe(containerOperationKey));
        }

        /// <summary>
        /// Must be called with the container lock held; a key with no stored service only produces
        /// a debug trace.
        /// </summary>
        private void ForceContainerIdRegisteredUnsafe(ContainerOperationKey containerOperationKey)
        {
            if (_containerServices.TryGetValue(containerOperationKey, out var containerOperationService))
            {
                containerOperationService.Force();
            }
            else
            {
                tracer.Decorate(containerOperationKey).Debug("ForceIfRegistered invoked on ContainerOperationKey that was not registered, the operation will be omitted.");
            }
        }

        /// <summary>
        /// Builds the item key outside the lock; an item key with Guid.Empty as its Id forces
        /// whichever registered service matches the operation, item name and container.
        /// </summary>
        protected void ForceItemIfRegistered(string itemOperationName, ItemKey itemKey) => ForceItemIfRegistered(itemOperationName.ToItemOperationKey(itemKey));

        /// <summary>
        /// Looks up and forces the service while the item lock is held.
        /// </summary>
        protected void ForceItemIfRegistered(ItemOperationKey itemOperationKey)
        {
            _lockPolicyItemServices.ExecuteWithLock(() => ForceItemIdRegisteredUnsafe(itemOperationKey));
        }

        private void ForceItemIdRegisteredUnsafe(ItemOperationKey itemOperationKey)
        {
            // TryGetValue goes through ItemForceEqualityComparer, so the wildcard Id rule decides
            // which service, if any, is forced.
            if (_itemServices.TryGetValue(itemOperationKey, out var itemOperationService))
            {
                itemOperationService.Force();
            }
            else
            {
                tracer.Decorate(itemOperationKey).Debug("ForceIfRegistered invoked on ItemOperationKey that was not registered, the operation will be omitted.");
            }
        }

        /// <summary>
        /// Forces every container service with the given operation name, whatever its container,
        /// while the container lock is held.
        /// </summary>
        protected void ForceAllContainers(string operationName)
        {
            _lockPolicyContainerServices.ExecuteWithLock(() => ForceAllContainersCore(operationName));
        }

        private void ForceAllContainersCore(string operationName)
        {
            // Operation names are compared with string.Equals, which is ordinal and
            // case-sensitive. The cast reads OperationName through the base key type, and the
            // dictionary must not change while this loop enumerates it.
            foreach (var service in _containerServices.Where(pair => ((OperationKey)(pair.Key)).OperationName.Equals(operationName)).Select(pair => pair.Value))
                service.Force();
        }

        /// <summary>
        /// Forces every item service with the given operation name whose item belongs to the given
        /// container, under the item lock.
        /// </summary>
        protected void ForceAllItems(string operationName, ContainerKey containerKey)
        {
            _lockPolicyItemServices.ExecuteWithLock(() => ForceAllItemsCore(operationName, containerKey));
        }

        private void ForceAllItemsCore(string operationName, ContainerKey containerKey)
        {
            // The container match uses ContainerKey.Equals directly, not the item comparer, so the
            // item Id plays no part in this selection.
            foreach (var service in _itemServices.Where(pair => ((OperationKey)(pair.Key)).OperationName.Equals(operationName) && pair.Key.ItemKey.Container.Equals(containerKey)).Select(pair => pair.Value))
                service.Force();
        }

        /// <summary>
        /// Forces every item service with the given operation name and item name in any container,
        /// under the item lock.
        /// </summary>
        protected void ForceAllItems(string operationName, string itemName)
        {
            _lockPolicyItemServices.ExecuteWithLock(() => ForceAllItemsCore(operationName, itemName));
        }

        /// <summary>
        /// Matches on operation name and item name with ordinal string comparison. It takes no lock
        /// itself, so the public path reaches it through ForceAllItems.
        /// </summary>
        protected void ForceAllItemsCore(string operationName, string itemName)
        {
            foreach (var service in _itemServices.Where(pair => ((OperationKey)(pair.Key)).OperationName.Equals(operationName) && pair.Key.ItemKey.Name.Equals(itemName)).Select(pair => pair.Value))
                service.Force();
        }

        /// <summary>
        /// Forces every item service registered for the operation name, across all containers and
        /// items, under the item lock.
        /// </summary>
        protected void ForceAllItems(string operationName)
        {
            _lockPolicyItemServices.ExecuteWithLock(() => ForceAllItemsCore(operationName));
        }

        /// <summary>
        /// Filters only on operation name and forces each match while the item lock is held.
        /// </summary>
        private void ForceAllItemsCore(string operationName)
        {
            foreach (var service in _itemServices.Where(pair => ((OperationKey)(pair.Key)).OperationName.Equals(operationName)).Select(pair => pair.Value))
                service.Force();
        }

        /// <summary>
        /// Each kind-specific check takes that kind's lock, so the presence test does not read the
        /// dictionary while another thread under the same lock is changing it.
        /// </summary>
        private bool CheckIfServiceRegistered(CommonOperationKey commonOperationKey)
        {
            return _lockPolicyCommonServices.ExecuteWithLock(() => CheckIfServiceRegisteredUnsafe(commonOperationKey));
        }

        private bool CheckIfServiceRegistered(ContainerOperationKey containerOperationKey)
        {
            return _lockPolicyContainerServices.ExecuteWithLock(() => CheckIfServiceRegisteredUnsafe(containerOperationKey));
        }

        private bool CheckIfServiceRegistered(ItemOperationKey itemOperationKey)
        {
            return _lockPolicyItemServices.ExecuteWithLock(() => CheckIfServiceRegisteredUnsafe(itemOperationKey));
        }

        /// <summary>
        /// The service is stored before its event is subscribed, and the Added hook runs last,
        /// outside the lock, once the service is both stored and wired.
        /// </summary>
        private void RunRegisterCommonService(IOperationService service, CommonOperationKey operationKey)
        {
            // Dictionary.Add throws ArgumentException if an equal key was stored after the earlier
            // presence check.
            _lockPolicyCommonServices.ExecuteWithLock(() => RegisterCommonServiceUnsafe(service, operationKey));
            tracer.Decorate(operationKey).Debug("Register message handler for event operation.");

            // Register service message in order to receive event operation messages and route them to message processor
            service.OnMessageAvailable += RunProcessCommonOperationServiceMessage;

            // Handle common service added
            ProcessCommonServiceAdded(operationKey);
        }

        /// <summary>
        /// Same order as the common path: store under the container lock, trace, subscribe, then
        /// notify the derived handler.
        /// </summary>
        private void RunRegisterContainerService(IOperationService service, ContainerOperationKey operationKey)
        {
            _lockPolicyContainerServices.ExecuteWithLock(() => RegisterContainerServiceUnsafe(service, operationKey));
            tracer.Decorate(operationKey).Debug("Register message handler for event operation.");

            // Register service message in order to receive event operation messages and route them to message processor
            service.OnMessageAvailable += RunProcessContainerOperationServiceMessage;

            // Handle container service added
            ProcessContainerServiceAdded(operationKey);
        }

        /// <summary>
        /// Stores the item service, then subscribes before tracing; either way,
        /// ProcessItemServiceAdded runs only after both steps.
        /// </summary>
        private void RunRegisterItemService(IOperationService service, ItemOperationKey operationKey)
        {
            _lockPolicyItemServices.ExecuteWithLock(() => RegisterItemServiceUnsafe(service, operationKey));

            // Register service message in order to receive event operation messages and route them to message processor
            service.OnMessageAvailable += RunProcessItemOperationServiceMessage;
            tracer.Decorate(operationKey).Debug("Register message handler for event operation.");

            // Handle item service added
            ProcessItemServiceAdded(operationKey);
        }

        /// <summary>
        /// Detaching the handler first means events the service raises from here on no longer reach
        /// the processor, so none arrive after the Removed hook has run.
        /// </summary>
        private void RunUnregisterCommonService(IOperationService service, CommonOperationKey operationKey)
        {
            // Unregister service message in order to stop routing event operation messages to message processor
            service.OnMessageAvailable -= RunProcessCommonOperationServiceMessage;

            // Removal uses the service's key, and the Removed hook is called after the lock is
            // released.
            _lockPolicyCommonServices.ExecuteWithLock(() => UnregisterCommonServiceUnsafe(operationKey));
            tracer.Decorate(operationKey).Debug("Unregister message handler for event operation.");

            // Handle common service removed
            ProcessCommonServiceRemoved(operationKey);
        }

        /// <summary>
        /// Mirrors the common path for container services: unsubscribe, remove under lock, trace,
        /// then the Removed hook.
        /// </summary>
        private void RunUnregisterContainerService(IOperationService service, ContainerOperationKey operationKey)
        {
            // Unregister service message in order to stop routing event operation messages to message processor
            service.OnMessageAvailable -= RunProcessContainerOperationServiceMessage;

            _lockPolicyContainerServices.ExecuteWithLock(() => UnregisterContainerServiceUnsafe(operationKey));
            tracer.Decorate(operationKey).Debug("Unregister message handler for event operation.");

            // Handle container service removed
            ProcessContainerServiceRemoved(operationKey);
        }

        /// <summary>
        /// Mirrors the common path for item services; the removal goes through the wildcard
        /// comparer.
        /// </summary>
        private void RunUnregisterItemService(IOperationService service, ItemOperationKey operationKey)
        {
            // Unregister service message in order to stop routing event operation messages to message processor
            service.OnMessageAvailable -= RunProcessItemOperationServiceMessage;

            _lockPolicyItemServices.ExecuteWithLock(() => UnregisterItemServiceUnsafe(operationKey));
            tracer.Decorate(operationKey).Debug("Unregister message handler for event operation.");

            // Handle item service removed
            ProcessItemServiceRemoved(operationKey);
        }


        /// <summary>
        /// Callers must already hold the common lock; the lock-taking overloads above wrap these
        /// checks.
        /// </summary>
        private bool CheckIfServiceRegisteredUnsafe(CommonOperationKey commonOperationKey) => _commonServices.ContainsKey(commonOperationKey);

        private bool CheckIfServiceRegisteredUnsafe(ContainerOperationKey containerOperationKey) => _containerServices.ContainsKey(containerOperationKey);

        /// <summary>
        /// Uses ItemForceEqualityComparer, so an empty Id on either key counts as a match.
        /// </summary>
        private bool CheckIfServiceRegisteredUnsafe(ItemOperationKey itemOperationKey) => _itemServices.ContainsKey(itemOperationKey);

        /// <summary>
        /// The Register*Unsafe and Unregister*Unsafe helpers assume the caller holds the matching
        /// lock; Dictionary.Add throws ArgumentException on an equal key.
        /// </summary>
        private void RegisterCommonServiceUnsafe(IOperationService service, CommonOperationKey operationKey) => _commonServices.Add(operationKey, service);

        private void RegisterContainerServiceUnsafe(IOperationService service, ContainerOperationKey operationKey) => _containerServices.Add(operationKey, service);

        private void RegisterItemServiceUnsafe(IOperationService service, ItemOperationKey operationKey) => _itemServices.Add(operationKey, service);

        /// <summary>
        /// Dictionary.Remove returns false for a missing key, and that result is ignored here.
        /// </summary>
        private void UnregisterCommonServiceUnsafe(CommonOperationKey operationKey) => _commonServices.Remove(operationKey);

        private void UnregisterContainerServiceUnsafe(ContainerOperationKey operationKey) => _containerServices.Remove(operationKey);

        private void UnregisterItemServiceUnsafe(ItemOperationKey operationKey) => _itemServices.Remove(operationKey);

        /// <summary>
        /// Handles the occurrence event operation service occurred message
        /// </summary>
        /// <param name="commonOperationKey">Event operation key that occurred</param>
        protected abstract void ProcessCommonServiceAdded(CommonOperationKey commonOperationKey);


        /// <summary>
        /// Handles the occurrence of container service occurred message
        /// </summary>
        /// <param name="containerOperationKey">Container operation key that occurred</param>
        protected abstract void ProcessContainerServiceAdded(ContainerOperationKey containerOperationKey);


        /// <summary>
        /// Handles the occurrence of item service occurred message
        /// </summary>
        /// <param name="itemOperationKey">Item operation key that occurred</param>
        protected abstract void ProcessItemServiceAdded(ItemOperationKey itemOperationKey);


        /// <summary>
        /// Subscribed to each common service's OnMessageAvailable. It takes no lock, so it runs on
        /// whatever thread raises the event and may run alongside registry changes.
        /// </summary>
        private void RunProcessCommonOperationServiceMessage(object sender, MessageEventArgs args)
        {
            // A null args or a null key throws ArgumentNullException back into the code that
            // raised the event.
            if (args?.Key == null)
                throw new ArgumentNullException(nameof(args));
            // A key of the wrong kind throws ArgumentException rather than being routed to another
            // processor; the message itself is passed on unchecked, even when it is null.
            if (!(args.Key is CommonOperationKey commonOperationKey))
                throw new ArgumentException($"args.Key is {args.Key.GetType().FullName} which is not of a type {typeof(CommonOperationKey).FullName}");
            ProcessCommonOperationServiceMessage(commonOperationKey, args.Message);
        }

        /// <summary>
        /// Handles the specified common operation service message
        /// </summary>
        /// <param name="commonOperationKey">Common operation key sent with the specified message</param>
        /// <param name="message">Message to process</param>
        protected abstract void ProcessCommonOperationServiceMessage(CommonOperationKey commonOperationKey, Message message);


        /// <summary>
        /// Handler for container services: it applies the same null and key-kind checks before
        /// forwarding to ProcessContainerOperationServiceMessage.
        /// </summary>
        private void RunProcessContainerOperationServiceMessage(object sender, MessageEventArgs args)
        {
            if (args?.Key == null)
                throw new ArgumentNullException(nameof(args));
            if (!(args.Key is ContainerOperationKey containerOperationKey))
                throw new ArgumentException($"args.Key is {args.Key.GetType().FullName} which is not of a type {typeof(ContainerOperationKey).FullName}");
            ProcessContainerOperationServiceMessage(containerOperationKey, args.Message);
        }

        /// <summary>
        /// Handles the specified container operation service message
        /// </summary>
        /// <param name="containerOperationKey">Container operation key sent with the specified message</param>
        /// <param name="message">Message to process</param>
        protected abstract void ProcessContainerOperationServiceMessage(ContainerOperationKey containerOperationKey, Message message);


        /// <summary>
        /// Handler for item services: it applies the same null and key-kind checks before
        /// forwarding to ProcessItemOperationServiceMessage.
        /// </summary>
        private void RunProcessItemOperationServiceMessage(object sender, MessageEventArgs args)
        {
            if (args?.Key == null)
                throw new ArgumentNullException(nameof(args));
            if (!(args.Key is ItemOperationKey itemOperationKey))
                throw new ArgumentException($"args.Key is {args.Key.GetType().FullName} which is not of a type {typeof(ItemOperationKey).FullName}");
            ProcessItemOperationServiceMessage(itemOperationKey, args.Message);
        }

        /// <summary>
        /// Handles the specified item operation service message
        /// </summary>
        /// <param name="itemOperationKey">Item operation key sent with the specified message</param>
        /// <param name="message">Message to process</param>
        protected abstract void ProcessItemOperationServiceMessage(ItemOperationKey itemOperationKey, Message message);


        /// <summary>
        /// Handles the removal of event operation service message
        /// </summary>
        /// <param name="commonOperationKey">Event operation key that was removed</param>
        protected abstract void ProcessCommonServiceRemoved(CommonOperationKey commonOperationKey);


        /// <summary>
        /// Handles the removal of container service message
        /// </summary>
        /// <param name="containerOperationKey">Container operation key that was removed</param>
        protected abstract void ProcessContainerServiceRemoved(ContainerOperationKey containerOperationKey);


        /// <summary>
        /// Handles the removal of item service message
        /// </summary>
        /// <param name="itemOperationKey">Item operation key that was removed</param>
        protected abstract void ProcessItemServiceRemoved(ItemOperationKey itemOperationKey);


        /// <summary>
        /// Handles the specified non operation message
        /// </summary>
        /// <param name="message">Message to process</param>
        protected abstract void ProcessNonOperationServiceMessage(Message message);

    }

}
