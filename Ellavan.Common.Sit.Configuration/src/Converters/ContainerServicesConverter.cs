/*
 * Builds, for one container node and one audited system, the map from operation keys to extended
 * service configurations, keeping only the operations that are active. Convert first keys every
 * injected default service to the container. It then adds one item root service entry for each
 * item node that the item delegate returns. Next it overlays any services found under the
 * container's audited system, SQLASit and Services nodes. Last, it filters the map through the
 * activity delegate using the container state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ContainerServicesConverter : IConverter<KeyValuePair<IACNode, ContainerState>, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>
    {
        private readonly string _auditedSystemId;

        private readonly Func<OperationKey, ContainerState, bool> _isContainerOperationActiveDelegate;

        private readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> _defaults;
        /// <summary>
        /// The one service name and configuration that is added for every item in the container.
        /// </summary>
        private readonly KeyValuePair<string, ServiceConfigurationExtended> _itemRootServiceConfigurationDefaults;

        private readonly Func<IACNode, ICollection<IACNode>> _getItemsFromContainer;

        /// <summary>
        /// A child of the Services node with this name is never read as a custom service.
        /// </summary>
        private readonly string _containerRootServiceName;

        public ContainerServicesConverter(
            string auditedSystemId,
            IReadOnlyDictionary<string, ServiceConfigurationExtended> defaults,
            KeyValuePair<string, ServiceConfigurationExtended> itemRootServiceConfigurationDefaults,
            string containerRootServiceName,
            Func<IACNode, ICollection<IACNode>> getItemsFromContainer,
            Func<OperationKey, ContainerState, bool> isContainerOperationActiveDelegate)
        {
            _defaults = Throw.IfNullElseReturn(defaults);
            _itemRootServiceConfigurationDefaults = Throw.IfNullElseReturn(itemRootServiceConfigurationDefaults);
            _getItemsFromContainer = Throw.IfNullElseReturn(getItemsFromContainer);
            _containerRootServiceName = Throw.IfNullOrEmptyElseReturn(containerRootServiceName);
            _auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId);
            _isContainerOperationActiveDelegate = Throw.IfNullElseReturn(isContainerOperationActiveDelegate);
        }

        /// <summary>
        /// The key is the container node and the value is its state, which is used only by the
        /// final filter.
        /// </summary>
        public IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> Convert(KeyValuePair<IACNode, ContainerState> containerNodeWithState)
        {
            var containerNode = containerNodeWithState.Key;
            var containerState = containerNodeWithState.Value;

            var items = _getItemsFromContainer(containerNode);
            // The container node name must parse as a GUID, because the Guid constructor throws
            // FormatException otherwise.
            var containerKey = new ContainerKey(new Guid(containerNode.Name));

            var services = new Dictionary<OperationKey, ServiceConfigurationExtended>();

            // Every step after the first uses ?. and using accepts null, so if any node on the
            // path is missing, servicesNode is null and only defaults and item entries are
            // returned.
            using (var auditedSystemsNode = containerNode.CheckChildByName(NodeNames.Root
                .ManagedObjects
                .ContainerId
                .AuditedSystems
                .Name))
            using (var targetSystemNode = auditedSystemsNode?.CheckChildByName(_auditedSystemId))
            using (var sqlaSitNode = targetSystemNode?.CheckChildByName(NodeNames.Root
                .ManagedObjects
                .ContainerId
                .AuditedSystems
                .SQLASit
                .Name))
            using (var servicesNode = sqlaSitNode?.CheckChildByName(NodeNames.Root
                .ManagedObjects
                .ContainerId
                .AuditedSystems
                .SQLASit
                .Services
                .Name))
            {
                // Defaults are added before the custom services, so a custom service with the same
                // key replaces its default further down.
                foreach (var defaultService in _defaults)
                {
                    var operationKey = new ContainerOperationKey(defaultService.Key, containerKey);
                    services.Add(operationKey, defaultService.Value);
                }

                foreach (var item in items)
                {
                    // The item's GUID comes from its node name, and its value comes from the
                    // audit_item_value attribute, with the node name passed as the second
                    // argument.
                    var itemKey = new ItemKey(
                        new Guid(item.Name),
                        item.GetAttributeString(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.audit_item_value, item.Name),
                        containerKey);

                    // Every item receives the same root service name and configuration.
                    // Dictionary.Add throws ArgumentException if two items produce equal keys.
                    services.Add(new ItemOperationKey(_itemRootServiceConfigurationDefaults.Key, itemKey), _itemRootServiceConfigurationDefaults.Value);
                }

                if (servicesNode != null)
                {

                    foreach (var customService in servicesNode.GetChildrenDict())
                    {
                        var serviceName = customService.Key;

                        // The container root service is skipped here, so any default entry already
                        // stored under that name is left unchanged.
                        if (serviceName == _containerRootServiceName)
                        {
                            continue;
                        }

                        var serviceKey = new ContainerOperationKey(serviceName, containerKey);
                        // A service that has a default is converted with that default as its base.
                        // A service with no default must carry its whole configuration in the
                        // node, which CustomServicesExtendedConverter reads.
                        var serviceConfigurationExtended = _defaults.ContainsKey(serviceName)
                            ? new ServicesExtendedConverter(_defaults[serviceName]).Convert(customService.Value)
                            : new CustomServicesExtendedConverter().Convert(customService.Value);

                        if (services.ContainsKey(serviceKey)) // Replace the default service config with the custom one
                        {
                            services[serviceKey] = serviceConfigurationExtended;
                        }
                        else
                        {
                            services.Add(serviceKey, serviceConfigurationExtended);
                        }
                    }
                }
            }

            // The result is a new dictionary that holds only the pairs the delegate accepts for
            // this container's state.
            return services
                .Where(pair => _isContainerOperationActiveDelegate(pair.Key, containerState))
                .ToDictionary(e => e.Key, e => e.Value);
        }
    }
}
