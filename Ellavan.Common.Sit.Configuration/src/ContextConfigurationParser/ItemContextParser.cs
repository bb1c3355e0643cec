/*
 * Builds one configuration parser per item found under each container node. Each parser is keyed
 * by an ItemKey that combines the item's GUID, its version string and the owning container's key.
 * Item nodes come from the delegate supplied at construction, so UpdateMap does not itself walk
 * the container's children. A parser is created the first time its key is seen and reused after
 * that, and it is given an ItemAndContainerNodesPair.
 */
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    // Ellavan.Common.AuditCore (035) would take the name AuditCore here; Ellavan.AuditCore is meant.
    using AuditCore = global::Ellavan.AuditCore;

    public class ItemContextParser : ConfigurationContextParser<ICollection<AuditCore.IACNode>, ItemAndContainerNodesPair, ItemKey, ItemConfiguration>
    {
        private readonly Func<AuditCore.IACNode, ICollection<AuditCore.IACNode>> getItemNodesFromContainerNode;
        public ItemContextParser(IConverter<ItemAndContainerNodesPair, ItemConfiguration> converter, ITracer tracer, Func<AuditCore.IACNode, ICollection<AuditCore.IACNode>> getItemNodesFromContainerNode) : base(converter, tracer)
        {
            // UpdateMap calls this delegate for every container node and has no other source of
            // item nodes, so a null delegate is rejected here.
            this.getItemNodesFromContainerNode = Throw.IfNullElseReturn(getItemNodesFromContainerNode, "Container's node is necessary to get the item's settings.");
            Throw.IfNull(tracer, "Tracer is mandatory to trace exceptions and errors.");
            Throw.IfNull(converter, "Converter is mandatory for conversion of nodes.");
        }

        protected override void UpdateMap(ICollection<AuditCore.IACNode> containerNodes)
        {
            //Packtiyng of container and item nodes make possible to process item configuration by the common convertor
            foreach (AuditCore.IACNode containerNode in containerNodes)
            {
                // The container key is built once per container and shared by every ItemKey
                // beneath it; a Name that is not a GUID string makes the Guid constructor throw.
                Keys.ContainerKey containerKey = new Keys.ContainerKey(new Guid(containerNode.Name));

                foreach (AuditCore.IACNode itemnode in this.getItemNodesFromContainerNode(containerNode))
                {
                    // Both the GUID and the version come from the item node: the GUID from its
                    // Name, and the version from its version attribute, with the node's Name
                    // passed as the second argument.
                    ItemKey key = new ItemKey(new Guid(itemnode.Name), itemnode.GetAttributeString(Configuration.NodesReader.NodeNames.Metainformation.VersionAttribute, itemnode.Name), containerKey);
                    this.existInputs.Add(key);

                    IConfigParser<ItemAndContainerNodesPair, ItemConfiguration> current;
                    TracerDecorator decoratedTracer = new TracerDecorator(this.tracer, key);
                    // Only a new parser gets the decorated tracer; a reused one keeps the tracer
                    // it was created with.
                    if (!this.map.ContainsKey(key))
                    {
                        current = new ConfigurationParser<ItemAndContainerNodesPair, ItemConfiguration>(this.converter, decoratedTracer);
                    }
                    else
                    {
                        current = this.map.Get(key);
                    }

                    current.Parse(new ItemAndContainerNodesPair(containerNode, itemnode));
                    this.map.Set(key, current);
                }
            }
        }
    }
}
