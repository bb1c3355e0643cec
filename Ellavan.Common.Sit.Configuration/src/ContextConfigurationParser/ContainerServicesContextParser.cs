/*
 * Turns a dictionary of container nodes and their ContainerState values into per-container service
 * configuration parsers held in the inherited map. For each pair, UpdateMap derives a ContainerKey
 * from the node's Name and records it in existInputs. It then creates a
 * CollectionConfigurationParser, or reuses the one already stored under that key, feeds it the
 * whole node-and-state pair and writes it back. Reusing the parser carries any state it holds from
 * earlier Parse calls into later updates.
 */
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    // Ellavan.Common.AuditCore (035) would take the name AuditCore here; Ellavan.AuditCore is meant.
    using AuditCore = global::Ellavan.AuditCore;

    public class ContainerServicesContextParser : ConfigurationContextParser<IReadOnlyDictionary<AuditCore.IACNode, ContainerState>, KeyValuePair<AuditCore.IACNode, ContainerState>, ContainerKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>
    {
        public ContainerServicesContextParser(IConverter<KeyValuePair<AuditCore.IACNode, ContainerState>, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> converter, ITracer tracer)
            : base(converter, tracer)
        {
        }

        protected override void UpdateMap(IReadOnlyDictionary<AuditCore.IACNode, ContainerState> containersWithStatuses)
        {
            foreach (KeyValuePair<AuditCore.IACNode, ContainerState> containerWithStatus in containersWithStatuses)
            {
                // The Guid constructor throws when the node's Name is null or not a GUID string,
                // so every container node must be named by its GUID.
                ContainerKey key = new ContainerKey(new System.Guid(containerWithStatus.Key.Name));
                this.existInputs.Add(key);
                IConfigParser<KeyValuePair<AuditCore.IACNode, ContainerState>, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> current;

                // Only a newly created parser receives this decorated tracer; a reused parser
                // keeps the tracer it was built with.
                TracerDecorator decoratedTracer = new TracerDecorator(this.tracer, key);
                if (!this.map.ContainsKey(key))
                {
                    current = new CollectionConfigurationParser<KeyValuePair<AuditCore.IACNode, ContainerState>, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>, KeyValuePair<OperationKey, ServiceConfigurationExtended>>(this.converter, decoratedTracer);
                }
                else
                {
                    current = this.map.Get(key);
                }

                current.Parse(containerWithStatus);
                this.map.Set(key, current);
            }
        }
    }
}
