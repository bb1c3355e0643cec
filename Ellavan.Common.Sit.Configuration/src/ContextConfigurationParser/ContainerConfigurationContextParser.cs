/*
 * Parses per-container configuration from the containers' nodes plus one shared common node. Each
 * container node name must be a GUID, which becomes the ContainerKey. Each container's node is
 * paired with one retention period read from the common node, and the pair goes to that
 * container's reusable ConfigurationParser.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    public class ContainerConfigurationContextParser : ConfigurationContextParser<CommonAndContainersNodesPair, ContainerConfigurationRawData, ContainerKey, ContainerConfiguration>
    {
        private readonly IConverter<IACNode, int> retentionPeriodConverter;

        public ContainerConfigurationContextParser(IConverter<ContainerConfigurationRawData, ContainerConfiguration> converter,
                                                    IConverter<IACNode, int> retentionPeriodConverter, ITracer tracer)
            : base(converter, tracer)
        {
            this.retentionPeriodConverter = retentionPeriodConverter;
        }

        protected override void UpdateMap(CommonAndContainersNodesPair commonAndContainersNodes)
        {
            // Read once per Parse and shared by every container in this batch. If this throws, no
            // container is updated and the base class records the error.
            var retentionPeriod = retentionPeriodConverter.Convert(commonAndContainersNodes.CommonNode);
            foreach (var node in commonAndContainersNodes.ContainerNodes)
            {
                // Guid.Parse throws on a name that is not a GUID. That aborts the rest of the
                // loop, and the base Parse records the error.
                var key = new ContainerKey(Guid.Parse(node.Name));
                existInputs.Add(key);
                // This key-tagged tracer is used only when a new parser is made. A reused parser
                // keeps the tracer it was created with.
                var tracer = new TracerDecorator(this.tracer, key);
                var rawData = new ContainerConfigurationRawData(node, retentionPeriod);
                IConfigParser<ContainerConfigurationRawData, ContainerConfiguration> parser = null;
                // Reusing the existing parser keeps its previous state, and Parse then updates it
                // with the new raw data.
                if (map.ContainsKey(key))
                {
                    parser = map.Get(key);
                }
                else
                    parser = new ConfigurationParser<ContainerConfigurationRawData, ContainerConfiguration>(converter, tracer);

                parser.Parse(rawData);
                map.Set(key, parser);
            }
        }
    }
}
