/*
 * Builds one service-configuration parser per item under each container node, keyed by ItemKey.
 * The constructor's delegate lists the item nodes of a container. Each key is formed from the
 * item's GUID Name, its version attribute and the container's key. An existing parser for that key
 * is reused, otherwise a new CollectionConfigurationParser is created. Only the item node itself
 * is parsed, unlike ItemContextParser, which pairs it with its container.
 */
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Tracer;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    // Ellavan.Common.AuditCore (035) would take the name AuditCore here; Ellavan.AuditCore is meant.
    using AuditCore = global::Ellavan.AuditCore;

    public class ItemServicesContextParser : ConfigurationContextParser<ICollection<AuditCore.IACNode>, AuditCore.IACNode, ItemKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>>
    {
        private readonly Func<AuditCore.IACNode, ICollection<AuditCore.IACNode>> getItemNodesFromContainer;

        public ItemServicesContextParser(IConverter<AuditCore.IACNode, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> converter, ITracer tracer, Func<AuditCore.IACNode, ICollection<AuditCore.IACNode>> getItemNodesFromContainer)
            : base(converter, tracer)
        {
            // A null delegate is rejected before it is stored, since UpdateMap calls it for every
            // container node.
            Throw.IfNull(getItemNodesFromContainer, "Container's node is necessary to get the item's settings.");
            Throw.IfNull(tracer, "Tracer is mandatory to trace exceptions and errors.");
            Throw.IfNull(converter, "Converter is mandatory for conversion of nodes.");

            this.getItemNodesFromContainer = getItemNodesFromContainer;
        }

        protected override void UpdateMap(ICollection<AuditCore.IACNode> containerNodes)
        {
            foreach (AuditCore.IACNode containerNode in containerNodes)
            {
                ContainerKey containerKey = new Keys.ContainerKey(new Guid(containerNode.Name));
                foreach (AuditCore.IACNode itemnode in this.getItemNodesFromContainer(containerNode))
                {
                    // A null or non-GUID Name on an item node makes the Guid constructor throw,
                    // and the exception propagates out of UpdateMap at that item.
                    Keys.ItemKey key = new Keys.ItemKey(new Guid(itemnode.Name), itemnode.GetAttributeString(Configuration.NodesReader.NodeNames.Metainformation.VersionAttribute, itemnode.Name), containerKey);
                    this.existInputs.Add(key);

                    IConfigParser<AuditCore.IACNode, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> current;
                    // The decorated tracer is used only when no parser exists yet for this key.
                    TracerDecorator decoratedTracer = new TracerDecorator(this.tracer, key);

                    if (!this.map.ContainsKey(key))
                    {
                        current = new CollectionConfigurationParser<AuditCore.IACNode, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>, KeyValuePair<OperationKey, ServiceConfigurationExtended>>(this.converter, decoratedTracer);
                    }
                    else
                    {
                        current = this.map.Get(key);
                    }

                    // If Parse throws, the Set below is skipped, so a newly created parser is not
                    // stored.
                    current.Parse(itemnode);
                    this.map.Set(key, current);
                }
            }
        }
    }
}
