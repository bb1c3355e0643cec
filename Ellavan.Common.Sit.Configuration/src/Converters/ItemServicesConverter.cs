/*
 * Builds the per-item service configuration map for one managed item node. Convert gets the item's
 * container node through the injected delegate and turns the container and item node names into
 * GUID-based keys. It seeds the map with one entry per default service. It then walks the services
 * under the item's SQLASit child, and each configured service either overrides a default entry or
 * adds a new one. Services that have a default are read by ServicesExtendedConverter seeded with
 * that default; the others go through CustomServicesExtendedConverter.
 */
using System;
using System.Collections.Generic;

using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Keys.TransferObjects;
using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ItemServicesConverter : IConverter<IACNode, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>
    {
        /// <summary>
        /// Default configurations keyed by service name; every name becomes an entry in each
        /// converted map, even when the item node lists no services.
        /// </summary>
        private readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> _defaults;
        /// <summary>
        /// Maps an item node to its container node; Convert disposes the returned node when it
        /// finishes.
        /// </summary>
        private readonly Func<IACNode, IACNode> _getContainerNodeFromItemNode;
        /// <summary>
        /// Service name whose child node is skipped in the services loop; a default under the same
        /// name still yields an entry.
        /// </summary>
        private readonly string _itemRootServiceName;


       

        public ItemServicesConverter(IReadOnlyDictionary<string, ServiceConfigurationExtended> defaults, string itemRootServiceName, Func<IACNode, IACNode> getContainerNodeFromItemNode)
        {

            _defaults = Throw.IfNullElseReturn(defaults);
           
            _getContainerNodeFromItemNode = Throw.IfNullElseReturn( getContainerNodeFromItemNode);
            _itemRootServiceName = Throw.IfNullOrEmptyElseReturn(itemRootServiceName);
        }





        public IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> Convert(IACNode itemNode)
        {

            

            using (var containerNode = _getContainerNodeFromItemNode(itemNode))
            {


                // Node names must be GUID strings; new Guid throws FormatException otherwise, so a
                // malformed container or item name aborts the whole conversion.
                var containerKey = new ContainerKey(new Guid(containerNode.Name));

                // The display name falls back to the node name when the attribute is absent.
                var itemKey = new ItemKey(new Guid(itemNode.Name), itemNode.GetAttributeString(NodeAttributeKeys.Root.ManagedObjects.ContainerId.ItemIdAttrKeys.DisplayName, itemNode.Name), containerKey);

                Dictionary<OperationKey, ServiceConfigurationExtended> result = new Dictionary<OperationKey, ServiceConfigurationExtended>();

                foreach (var defaultOpr in _defaults)
                {
                    var opKey = new ItemOperationKey(defaultOpr.Key, itemKey);

                    result.Add(opKey, defaultOpr.Value);
                }
                // CheckChildByName can yield null, so a missing SQLASit or Services child leaves
                // only the default entries; a using statement on a null resource skips disposal.
                using (var root = itemNode.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.Name))
                using (var servicesNode = root != null ? root.CheckChildByName(NodeNames.Root.ManagedObjects.ContainerId.AuditedSystems.ScopeItems.ItemId.SQLASit.Services.Name): null)
                {

                    if (servicesNode != null)
                    {
                        foreach (var serviceNode in servicesNode.GetChildrenDict())
                        {

                            string serviceName = serviceNode.Key;
                            if (serviceName == _itemRootServiceName)
                                continue;

                            var opKey = new ItemOperationKey(serviceName, itemKey);

                            // Example: with defaults A and B and child nodes A and C, A is read
                            // over default A and C goes through the custom converter, giving
                            // entries A, B and C.
                            ServiceConfigurationExtended serviceConfiguration = _defaults.ContainsKey(serviceName)
                                                                                                                    ? new ServicesExtendedConverter(_defaults[serviceName]).Convert(serviceNode.Value)
                                                                                                                    : new CustomServicesExtendedConverter().Convert(serviceNode.Value);

                            // Replaces the default-derived entry when the keys compare equal,
                            // otherwise adds an entry for a service with no default.
                            if (result.ContainsKey(opKey))
                                result[opKey] = serviceConfiguration;
                            else
                                result.Add(opKey, serviceConfiguration);
                        }

                    }
                }

                return result;
            }
        }

        
    }
}
