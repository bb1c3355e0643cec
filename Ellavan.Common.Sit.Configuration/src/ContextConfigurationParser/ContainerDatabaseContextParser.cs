/*
 * Parses per-container database configuration. The shared common database node is converted once
 * per Parse, and each container node is combined with that result. As in the other container
 * parsers, node names must be GUIDs, and each key keeps its own ConfigurationParser across Parse
 * calls.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Configuration.Converters;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    public class ContainerDatabaseContextParser : ConfigurationContextParser<ContainersDatabaseConfigurationNode, ContainerDatabaseConfigurationData, ContainerKey, DatabaseConfiguration>
    {
        private readonly CommonDatabaseConnectionConfigurationConverter commonDatabaseConverter;

        public ContainerDatabaseContextParser(IConverter<ContainerDatabaseConfigurationData, DatabaseConfiguration> converter,
                                        CommonDatabaseConnectionConfigurationConverter commonDatabaseConverter, ITracer tracer)
            : base(converter, tracer)
        {
            this.commonDatabaseConverter = Throw.IfNullElseReturn(commonDatabaseConverter, "commonDatabaseConverter");
        }

        protected override void UpdateMap(ContainersDatabaseConfigurationNode nodes)
        {
            // Converted before the loop. A failure here stops every container from updating in
            // this pass, and the base class records it.
            var commonDatabaseConfig = commonDatabaseConverter.Convert(nodes.CommonDatabaseConfigurationNode);
            foreach (var node in nodes.ContainerNodes)
            {
                // Duplicate node names map to the same key, so the later node is parsed into the
                // same parser after the earlier one.
                var key = new ContainerKey(Guid.Parse(node.Name));
                existInputs.Add(key);
                var tracer = new TracerDecorator(this.tracer, key);
                IConfigParser<ContainerDatabaseConfigurationData, DatabaseConfiguration> parser = null;
                if (map.ContainsKey(key))
                {
                    parser = map.Get(key);
                }
                else
                    parser = new ConfigurationParser<ContainerDatabaseConfigurationData, DatabaseConfiguration>(converter, tracer);
                // Every container gets the same common configuration object together with its own
                // node.
                var rawData = new ContainerDatabaseConfigurationData(commonDatabaseConfig, node);
                parser.Parse(rawData);
                map.Set(key, parser);
            }
        }
    }
}
