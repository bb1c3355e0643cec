/*
 * Reloads configuration from nodes supplied by a reader and exposes each parsed section through a
 * provider property. Refresh reads the common settings, collectors and container nodes once. It
 * runs the container-state parser, together with a license check, to learn which container nodes
 * are known and what state each is in. It then feeds subsets of those nodes to a fixed sequence of
 * parsers. Each parser lives in a field and is also returned as the matching IProvider, so the
 * properties hand out whatever the parser produced on its last Parse call. The license provider
 * instead wraps a new result of the creation policy on every access.
 */
namespace Ellavan.Common.Sit.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.AuditCore;
    using Ellavan.Common.Sit.Cancellation;
    using Ellavan.Common.Sit.CreationPolicy;
    using Ellavan.Common.Sit.Database.Configuration;
    using Ellavan.Common.Sit.Keys;
    using Ellavan.Common.Sit.OperationService.Keys;
    using Ellavan.Common.Sit.Provider;
    using Ellavan.Common.Sit.Sessions.Configuration;

    using ConfigurationParser;
    using NodesReader;
    using License;
    using RawConfigurationData;

    using ContextConfigurationParser;

    public class ConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Source of the raw common-settings, collectors and container nodes that Refresh reads at
        /// the start of each refresh.
        /// </summary>
        private readonly IConfigurationNodesReader dp;

        /// <summary>
        /// Turns the license flag plus container nodes into a map from container key to state;
        /// BuildContainersDictionary reads the map back with Get right after Parse, and
        /// ContainersProvider exposes the same map.
        /// </summary>
        private readonly IConfigParser<
            ContainersAndLicense,
            IReadOnlyDictionary<ContainerKey, ContainerState>
            > dq;

        /// <summary>
        /// Parses per-container configuration from the common node together with a container list;
        /// Refresh passes it the timed-out list.
        /// </summary>
        private readonly IContextConfigParser<
            CommonAndContainersNodesPair,
            ContainerKey,
            ContainerConfiguration
            > dr;

        private readonly IContextConfigParser<
            ICollection<IACNode>,
            ContainerKey,
            ICollection<ItemKey>> ds;

        private readonly IContextConfigParser<
            ICollection<IACNode>,
            ItemKey,
            ItemConfiguration> dt;

        private readonly IConfigParser<
            IACNode,
            ServiceConfigurationExtended
            > du;

        private readonly IConfigParser<
            CommonAndContainersNodesPair,
            IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>
            > dv;

        private readonly IContextConfigParser<
            ICollection<IACNode>,
            ItemKey,
            IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>
            > dw;

        /// <summary>
        /// Keyed by container node with its state, so this parser receives every matched container
        /// whatever its state, unlike the parsers that get filtered lists.
        /// </summary>
        private readonly IContextConfigParser<
            IReadOnlyDictionary<IACNode, ContainerState>,
            ContainerKey,
            IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>
            > dx;

        private readonly IConfigParser<
            IACNode,
            RemoteSessionsConfiguration
            > dy;

        private readonly IContextConfigParser<
            ContainersDatabaseConfigurationNode,
            ContainerKey,
            DatabaseConfiguration
            > dz;

        private readonly IContextConfigParser<
            ICollection<IACNode>,
            ContainerKey,
            string
            > ea;

        private readonly IConfigParser<
            IACNode,
            CommonConfiguration
            > eb;

        /// <summary>
        /// Creates license data; CheckLicense reaches it through the LicenseProvider property, as
        /// do outside callers.
        /// </summary>
        private readonly ICreationPolicy<ILicenseData> ec;

        public ConfigurationProvider(
            IConfigurationNodesReader reader,
            IConfigParser<
                ContainersAndLicense,
                IReadOnlyDictionary<ContainerKey, ContainerState>
                > containerStatesParser,
            IContextConfigParser<
                CommonAndContainersNodesPair,
                ContainerKey,
                ContainerConfiguration
                > containerConfigParser,
            IContextConfigParser<
                ICollection<IACNode>,
                ContainerKey,
                ICollection<ItemKey>
                > itemKeyContextParser,
            IContextConfigParser<
                ICollection<IACNode>,
                ItemKey,
                ItemConfiguration
                > itemConfigParser,
            IConfigParser<
                IACNode,
                ServiceConfigurationExtended
                > commonRootServiceParser,
            IConfigParser<
                CommonAndContainersNodesPair,
                IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>
                > commonServicesParser,
            IContextConfigParser<
                ICollection<IACNode>,
                ItemKey,
                IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>
                > itemServicesContextParser,
            IContextConfigParser<
                IReadOnlyDictionary<IACNode, ContainerState>,
                ContainerKey,
                IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>
                > containerServicesContextParser,
            IConfigParser<
                IACNode,
                RemoteSessionsConfiguration
                > remoteSessionParser,
            IContextConfigParser<
                ContainersDatabaseConfigurationNode,
                ContainerKey,
                DatabaseConfiguration
                > containerDatabaseConfigParser,
            IContextConfigParser<
                ICollection<IACNode>,
                ContainerKey,
                string
                > containerNameParser,
            IConfigParser<
                IACNode,
                CommonConfiguration
                > commonConfigurationParser,
            ICreationPolicy<ILicenseData> createLicense)
        {
            // Every dependency passes a Throw check with its own message before it is stored, so a
            // null argument stops construction instead of surfacing later during Refresh.
            Throw.IfNull(
                createLicense,
                "Creation policy for license cannot be null.");

            // set readers:
            this.dp =
                Throw.IfNullElseReturn(reader,
                    "Configuration file reader cannot be null");

            this.ec = createLicense;

            // set parsers:
            this.dq =
                Throw.IfNullElseReturn(containerStatesParser,
                    "Container parser cannot be null.");

            this.dr =
                Throw.IfNullElseReturn(containerConfigParser,
                    "Container configuration parser cannot be null.");

            this.ds =
                Throw.IfNullElseReturn(itemKeyContextParser,
                    "Item key parser cannot be null");

            this.dt =
                Throw.IfNullElseReturn(itemConfigParser,
                    "Item configuration parser cannot be null");

            this.du =
                Throw.IfNullElseReturn(commonRootServiceParser,
                    "Root services configuration parser cannot be null");

            this.dv =
                Throw.IfNullElseReturn(commonServicesParser,
                    "Common services parser cannot be null");

            this.dw =
                Throw.IfNullElseReturn(itemServicesContextParser,
                    "Item services parser cannot be null");

            this.dx =
                Throw.IfNullElseReturn(containerServicesContextParser,
                    "Container services parser cannot be null.");

            this.dy =
                Throw.IfNullElseReturn(remoteSessionParser,
                    "Remote sessions parser cannot be null");

            this.dz =
                Throw.IfNullElseReturn(containerDatabaseConfigParser,
                    "DB Configuration parser cannot be null");

            this.ea =
                Throw.IfNullElseReturn(containerNameParser,
                    "Container name parser cannot be null");

            this.eb =
                Throw.IfNullElseReturn(commonConfigurationParser,
                    "Common configuration parser cannot be null");
        }

        public void Refresh(ICancellationToken cancellationToken)
        {
            Throw.IfNull(cancellationToken,
                    "Cancellation token cannot be null at the Configuration Service Provider");

            // All node sets are read once here and shared by every parse call below, so each
            // section of one refresh comes from the same read.
            var commonsNode = dp.GetCommonSettingsNode();
            var collectorsNode = dp.GetCollectorsNode();
            // Container nodes whose name is not a known container id are dropped here and never
            // reach any later parser.
            var containersAll = BuildContainersDictionary(dp.GetContainerNodes());
            // Example: states A Running, B TimedOut, C any other state give time = [B] and
            // containers = [A, B]; C still reaches ParseContainerServices through containersAll.
            var time = containersAll.Where(a => a.Value.Equals(ContainerState.TimedOut)).Select(a => a.Key).ToList();
            var containers = containersAll.Where(a => a.Value.Equals(ContainerState.TimedOut) || a.Value.Equals(ContainerState.Running)).Select(a => a.Key).ToList();

            // Common sections are parsed first; the container parsers then get either the full
            // state map, the timed-out or running list, or only the timed-out list, as each call
            // below shows.
            ParseCommon(commonsNode);
            ParseRemoteSessions(commonsNode);
            ParseCommonRootServices(commonsNode);
            ParseCommonServicesConfig(
                commonsNode, containers);
            ParseContainerNamings(containers);
            ParseContainers(time, commonsNode);
            ParseContainerServices(containersAll);
            ParseDbConfig(
                containers,
                commonsNode,
                collectorsNode);
            ParseItemsKey(time);
            ParseItemsServices(time);
        }

        private IReadOnlyDictionary<IACNode, ContainerState> BuildContainersDictionary(
            ICollection<IACNode> containersNodes)
        {
            // The license result is computed before parsing, so the container-state parser always
            // receives a fresh flag alongside the raw nodes.
            dq.Parse(new ContainersAndLicense(CheckLicense(), containersNodes));
            var containersKeys = dq.Get();

            // A node is kept only if its Name parses as a Guid and some parsed container key has
            // that Id; for example, a node named "settings" is dropped, as is a Guid-named node
            // with no matching key.
            return containersNodes
                .Where(c =>
                    Guid.TryParse(c.Name, out var id) &&
                    containersKeys.Keys.Any(k => k.Id.Equals(id)))
                .ToDictionary(key => key, semm2 =>
                {
                    // Parse cannot fail here because the Where filter already accepted this name
                    // with TryParse.
                    var id = Guid.Parse(semm2.Name);

                    // First always finds a match, since Any succeeded for the same id; if several
                    // keys shared an id, the first in the map's enumeration order would supply the
                    // state.
                    return containersKeys.First(k => k.Key.Id.Equals(id)).Value;
                });
        }

        private void ParseContainers(ICollection<IACNode> containers, IACNode commonsNode)
        {
            // The pair puts the common node first and the container list second, the reverse of
            // this method's parameters.
            dr.Parse(new CommonAndContainersNodesPair(commonsNode, containers));
        }

        private void ParseContainerNamings(ICollection<IACNode> containers)
        {
            ea.Parse(containers);
        }

        private void ParseItemsKey(ICollection<IACNode> containers)
        {
            // Item keys are parsed before item configurations, both over the same container list
            // passed in by Refresh.
            ds.Parse(containers);
            dt.Parse(containers);
        }

        private void ParseCommonRootServices(IACNode commonsSettings)
        {
            du.Parse(commonsSettings);
        }

        private void ParseCommonServicesConfig(IACNode commonsSettings, ICollection<IACNode> containers)
        {
            // Uses the timed-out or running list from Refresh, so containers in any other state
            // add nothing to the common services result.
            dv.Parse(new CommonAndContainersNodesPair(commonsSettings, containers));
        }

        private void ParseContainerServices(
            IReadOnlyDictionary<IACNode, ContainerState> state)
        {
            // Takes the node-to-state map as is, leaving any use of the state to the parser.
            dx.Parse(state);
        }

        private void ParseItemsServices(ICollection<IACNode> items)
        {
            dw.Parse(items);
        }

        private void ParseRemoteSessions(IACNode remoteSessionsNode)
        {
            dy.Parse(remoteSessionsNode);
        }

        private void ParseDbConfig(ICollection<IACNode> containers, IACNode commonsNode, IACNode collectorsNode)
        {
            // Common and collectors nodes are combined into one pair, then wrapped with the
            // container list into the single input the database parser expects.
            dz.Parse(
                new ContainersDatabaseConfigurationNode(
                    new CommonAndCollectorsNodesPair(commonsNode, collectorsNode),
                    containers));
        }

        private void ParseCommon(IACNode commonsNode)
        {
            eb.Parse(commonsNode);
        }

        private bool CheckLicense()
        {
            // Reading LicenseProvider calls ec.Create again, so each check works on newly created
            // license data.
            var license = LicenseProvider.Get();
            // Only a license that is neither expired nor unavailable yields true; this flag goes
            // to the container-state parser in BuildContainersDictionary.
            return !license.IsExpired && !license.IsUnavailable;
        }

        /// <summary>
        /// Each property returns the parser field itself seen as a provider, so values read through
        /// it reflect the most recent Parse call made by Refresh.
        /// </summary>
        public IProvider<CommonConfiguration> CommonConfigurationProvider => eb;
        public IProvider<RemoteSessionsConfiguration> RemoteSessionsConfigurationProvider => dy;
        public IProvider<ContainerKey, ICollection<ItemKey>> ItemsProvider => ds;
        public IProvider<ContainerKey, ContainerConfiguration> ContainerConfigurationProvider => dr;
        public IProvider<ItemKey, ItemConfiguration> ItemConfigurationProvider => dt;
        public IProvider<ContainerKey, string> ContainerDisplayNameProvider => ea;
        public IProvider<ServiceConfigurationExtended> CommonRootServiceConfigurationProvider => du;
        public IProvider<IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> CommonServicesConfigurationProvider => dv;
        public IProvider<ContainerKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> ContainerServicesConfigurationProvider => dx;

        /// <summary>
        /// Filled from the timed-out container list, the same list ParseItemsKey receives.
        /// </summary>
        public IProvider<ItemKey, IReadOnlyDictionary<OperationKey, ServiceConfigurationExtended>> ItemServicesConfigurationProvider =>
            dw;

        public IProvider<ContainerKey, DatabaseConfiguration> ContainerDatabaseConfigurationProvider => dz;
        /// <summary>
        /// Exposes the key-to-state map from dq, not the node-keyed map built in
        /// BuildContainersDictionary.
        /// </summary>
        public IProvider<IReadOnlyDictionary<ContainerKey, ContainerState>> ContainersProvider => dq;

        /// <summary>
        /// Builds a new InstanceProvider around a newly created license on each access; a caller
        /// holding an earlier provider keeps its older data.
        /// </summary>
        public IProvider<ILicenseData> LicenseProvider => new InstanceProvider<ILicenseData>(ec.Create());
    }
}
