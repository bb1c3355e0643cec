/*
 * Builds a dictionary of per-operation service settings in three passes. It starts from the
 * defaults, keyed as common operations. It then adds one entry per container node, converted from
 * that node. Finally, services listed under the common settings replace or extend the common
 * entries. A service node is converted by ServicesExtendedConverter seeded with a matching default
 * where one exists, otherwise by CustomServicesExtendedConverter. The constructor's inputs are
 * held read-only and reused by every Convert call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class CommonServicesConverter :
        IConverter<CommonAndContainersNodesPair, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>
    {
        /// <summary>
        /// Defaults keyed by service name; they seed the result and are looked up again for each
        /// common service node to choose its converter.
        /// </summary>
        private readonly IReadOnlyDictionary<string, ServiceConfigurationExtended> _defaults;

        /// <summary>
        /// The Key names the operation used for every container entry; a non-null Value seeds each
        /// container's conversion, while a null Value makes containers use
        /// CustomServicesExtendedConverter.
        /// </summary>
        private readonly KeyValuePair<string, ServiceConfigurationExtended>_containerRootServiceDefaults;

        /// <summary>
        /// Service name whose node under the common Services node is skipped during the overlay
        /// pass.
        /// </summary>
        private readonly string _commonRootServiceName;

        public CommonServicesConverter(IReadOnlyDictionary<string, ServiceConfigurationExtended> defaults,
            KeyValuePair<string, ServiceConfigurationExtended> containerRootServiceDefaults, string commonRootServiceName)
        {
            _defaults = defaults.IfNullElseReturn(nameof(defaults));
            _containerRootServiceDefaults = containerRootServiceDefaults.IfNullElseReturn(nameof(containerRootServiceDefaults));
            _commonRootServiceName = commonRootServiceName.IfNullOrEmptyElseReturn(nameof(commonRootServiceName));
        }

        public IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended> Convert(CommonAndContainersNodesPair nodes)
        {
            // A new dictionary is built on each call, so later additions and overrides never touch
            // _defaults.
            var result = _defaults.ToDictionary(pair => (OperationKey)pair.Key.ToCommonOperationKey(), pair => pair.Value);

            foreach (var containerNode in nodes.ContainerNodes)
            {
                // Container node names must be GUID strings; new Guid throws FormatException
                // otherwise.
                var containerKey = new ContainerKey(new Guid(containerNode.Name));
                var operationKey = new ContainerOperationKey(_containerRootServiceDefaults.Key, containerKey);

                var serviceConfigurationExtended = _containerRootServiceDefaults.Value != null
                    ? new ServicesExtendedConverter(_containerRootServiceDefaults.Value).Convert(containerNode)
                    : new CustomServicesExtendedConverter()
                        .Convert(containerNode);


                result.Add(operationKey, serviceConfigurationExtended);
            }

            // Both nodes are disposed on either return path; a missing SQLASit child gives a null
            // servicesNode without reading Services.
            using (var commonNode = nodes.CommonNode.CheckChildByName(
                Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.CommonSettings.SQLASit.Name))
            using (var servicesNode = (commonNode != null)
                ? commonNode.CheckChildByName(Ellavan.Common.Sit.Configuration.NodesReader.NodeNames.Root.CommonSettings
                    .SQLASit.Services.Name)
                : null)
            {
                // With no Services node, the result holds only the defaults plus the container
                // entries.
                if (servicesNode == null)
                {
                    return result;
                }

                foreach (var serviceNode in servicesNode.GetChildrenDict())
                {
                    if (serviceNode.Key == _commonRootServiceName)
                    {
                        // Skip parameters of the root service since we don't need it here
                        continue;
                    }
                    
                    var operationKey = new CommonOperationKey(serviceNode.Key);
                    var servicesExtended = _defaults.ContainsKey(operationKey.OperationName)
                        ? new ServicesExtendedConverter(_defaults[operationKey.OperationName]).Convert(serviceNode.Value)
                        : new CustomServicesExtendedConverter().Convert(serviceNode.Value);

                    // A configured service whose key already came from the defaults replaces that
                    // default entry instead of being added twice.
                    if (result.ContainsKey(operationKey))
                    {
                        result[operationKey] = servicesExtended;
                    }
                    else
                    {
                        result.Add(operationKey, servicesExtended);
                    }
                }
                return result;
            }
        }
    }
}
