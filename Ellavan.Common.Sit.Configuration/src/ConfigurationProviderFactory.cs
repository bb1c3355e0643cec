/*
 * Builds a complete configuration provider by wiring one shared nodes reader to a set of
 * per-section parsers and converters. ConfigurationProviderFactory keeps the config-server source,
 * audited system id, tracer, defaults and caller-supplied delegates, and each Create call uses
 * them to build a new object graph. Several parsers receive methods of the same
 * ConfigurationNodesReader instance (GetItemNodes, GetContainerNodeFromItemNode,
 * GetActiveStorageNode), so they all resolve item, container and storage nodes through that one
 * reader. Create returns a ConfigurationProvider that holds the reader, every parser, and a
 * factory delegate for license data.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Configuration.Converters;
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Configuration.ContextConfigurationParser;
using Ellavan.Common.Sit.Configuration.License;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Configuration.RawConfigurationData;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.Configuration;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Configuration
{
    public class ConfigurationProviderFactory
    {
        private readonly ITracer tracer;
        private readonly IConfigurationDefaults defaults;
        private readonly IProvider<IConfigServer> configServerProvider;
        private readonly string auditedSystemId;
        private readonly IConverter<ItemAndContainerNodesPair, ItemConfiguration> itemConfigurationConverter;
        private readonly Func<OperationKey, ContainerState, bool> isContainerOperationActiveDelegate;
        private readonly Func<string, bool> checkItemTypeFunc;

        /// <summary>
        /// Every argument except checkItemTypeFunc goes through a Throw guard, and auditedSystemId
        /// must also be non-empty. checkItemTypeFunc is stored as given and is used only when
        /// Create passes it to the nodes reader.
        /// </summary>
        public ConfigurationProviderFactory(IProvider<IConfigServer> configServerProvider, string auditedSystemId, ITracer tracer, IConfigurationDefaults defaults,
                                            IConverter<ItemAndContainerNodesPair, ItemConfiguration> itemConfigurationConverter,
                                            Func<OperationKey, ContainerState, bool> isContainerOperationActiveDelegate,
                                            Func<string, bool> checkItemTypeFunc)
        {
            this.configServerProvider = Throw.IfNullElseReturn(configServerProvider, "configServerProvider");
            this.auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId, "auditedSystemId");
            this.tracer = Throw.IfNullElseReturn(tracer, "tracer");
            this.defaults = Throw.IfNullElseReturn(defaults, "defaults");
            this.isContainerOperationActiveDelegate = Throw.IfNullElseReturn(isContainerOperationActiveDelegate, "isContainerOperationActive");
            this.itemConfigurationConverter = Throw.IfNullElseReturn(itemConfigurationConverter, "itemConfigurationConverter");
            this.checkItemTypeFunc = checkItemTypeFunc;
        }

        /// <summary>
        /// The token is checked here and then handed to the nodes reader, so cancellation reaches
        /// the parsers only through that reader. Each call returns a separate provider with new
        /// parser instances, and no parser state is shared between calls.
        /// </summary>
        public IConfigurationProvider Create(ICancellationToken cancellationToken)
        {
            Throw.IfNull(cancellationToken, "cancellationToken");

            // One reader per provider: the method groups taken from it below bind to this
            // instance, so item, container and storage lookups in every parser go through the same
            // reader and the same cancellation token.
            var nodesReader = new ConfigurationNodesReader(configServerProvider, auditedSystemId, checkItemTypeFunc, cancellationToken, tracer);

            // The inner ContainerStateConverter yields a dictionary keyed by ContainerKey, and the
            // observer decorator is typed over its key/value pairs and given the tracer.
            var containersAndLicenseConverter = new ObserverConverterDecorator<ContainersAndLicense, IReadOnlyDictionary<ContainerKey, ContainerState>,
                                                KeyValuePair<ContainerKey, ContainerState>>(new ContainerStateConverter(auditedSystemId), tracer);

            // Container settings come from two converters: one fills gaps from
            // defaults.ContainerConfiguration, and the retention converter falls back to that
            // default's HistoricalSessionLifetimeMonths.
            var containerConfigurationContextParser = new ContainerConfigurationContextParser(
                new ContainerConfigurationConverter(auditedSystemId, defaults.ContainerConfiguration),
                new RetentionPeriodForAuditedDataConverter(defaults.ContainerConfiguration.HistoricalSessionLifetimeMonths),
                tracer);

            var itemKeyParser = new ItemKeyContextParser(new ItemKeyConverter(nodesReader.GetItemNodes), tracer);

            var itemConfigurationParser = new ItemContextParser(itemConfigurationConverter, tracer, nodesReader.GetItemNodes);

            // TracerDecorator tags trace output with a label: the root service key here, and fixed
            // parser names for the common and services parsers below.
            var commonServiceParser = new ConfigurationParser<IACNode, ServiceConfigurationExtended>(new CommonRootServiceConverter(defaults.CommonRootServiceConfiguration),
                    new TracerDecorator(tracer,defaults.CommonRootServiceConfiguration.Key));

            var commonConfigurationParser = new ConfigurationParser<IACNode, CommonConfiguration>(new CommonConfigurationConverter(defaults.CommonConfiguration),
                    new TracerDecorator(tracer, "CommonConfigurationParser"));

            var commonServicesParser = new ObserverConverterDecorator<CommonAndContainersNodesPair, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>,
                                                KeyValuePair<OperationKey, ServiceConfigurationExtended>>(
                new CommonServicesConverter(defaults.CommonServicesConfiguration, defaults.ContainerRootServiceConfiguration,
                                            defaults.CommonRootServiceConfiguration.Key),
                                            new TracerDecorator(tracer, "CommonServicesParser"));

            // The caller-supplied isContainerOperationActiveDelegate reaches only this converter,
            // together with the container-root service key and the item-root service defaults.
            var containerServicesParser = new ContainerServicesContextParser(
                new ContainerServicesConverter(auditedSystemId, defaults.ContainerServiceConfiguration, defaults.ItemRootServiceConfiguration,
                                                  defaults.ContainerRootServiceConfiguration.Key, nodesReader.GetItemNodes, isContainerOperationActiveDelegate), tracer);

            // Item services look up their owning container through the reader's
            // GetContainerNodeFromItemNode, so the result depends on the same reader state as the
            // other parsers.
            var itemServicesParser = new ItemServicesContextParser(new ItemServicesConverter(defaults.ItemServicesConfiguration, defaults.ItemRootServiceConfiguration.Key,
                                                                                nodesReader.GetContainerNodeFromItemNode), tracer, nodesReader.GetItemNodes);

            var remoteSessionsParser = new ConfigurationParser<IACNode, RemoteSessionsConfiguration>(new RemoteSessionConverter(nodesReader.GetActiveStorageNode),
                                            new TracerDecorator(tracer, "RemoteSessionsParser"));

            var storageConfigurationParser =
                new ContainerDatabaseContextParser(new ContainerDatabaseConverter(auditedSystemId, defaults.DatabaseConfiguration, nodesReader.GetItemNodes),
                                                    new CommonDatabaseConnectionConfigurationConverter(auditedSystemId), tracer);

            var managedObjectNameParser = new ContainerNameContextParser(new ContainerNameConverter(), tracer);

            // License data is not built here. The FunctionCreationPolicy wraps a lambda that
            // creates a LicenseData over the same config-server provider and system id each time
            // the policy invokes it.
            return new ConfigurationProvider(nodesReader,
                                             containersAndLicenseConverter,
                                             containerConfigurationContextParser,
                                             itemKeyParser, itemConfigurationParser,
                                             commonServiceParser,
                                             commonServicesParser, itemServicesParser, containerServicesParser,
                                             remoteSessionsParser,
                                             storageConfigurationParser,
                                             managedObjectNameParser,
                                             commonConfigurationParser,
                                             new FunctionCreationPolicy<ILicenseData>(() => new LicenseData(configServerProvider, auditedSystemId)));
        }
    }
}
