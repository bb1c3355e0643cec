/*
 * Turns collected SharePoint state for one web application into snapshot rows and metric inputs,
 * one site collection at a time. GetSiteCollectionConsumer converts and stores the site collection
 * entity, opens a writer context keyed by the entity id, writes its groups, memberships and
 * administrators right away, and then returns a consumer for the rest of the collected data. That
 * returned consumer is a chain of converters and fan-out compositors built by the private factory
 * methods, so each collected item is converted once and handed to both a writer and the relevant
 * metric calculators. Within one site collection the converters share a level id map and an object
 * id generator, which is how permission rows relate to the level and object ids produced on the
 * other branches.
 */
using Common.Logging;
using Ellavan.Common.SitLib.Upload;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Collect.Consumer;
using Ellavan.Spa.Sit.MetricCalculator;
using Ellavan.Spa.Sit.Snapshot.Adapter.Converter;
using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.Spa.Sit.Snapshot.Converter;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Writer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Object = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.SiteContentObject;
using SiteCollection = Ellavan.Spa.Sit.Snapshot.Entity.Common.SiteCollection;
using SPSiteCollection = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.STSiteCollection;
// Principal names both the snapshot row (Entity.Common) and the collected principal; this file means the collected one.
using Principal = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals.Principal;

namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
    /// <summary>
    /// Connect interfaces for persisting acquired data with underlaying logic of building an data relations.
    /// </summary>
    internal partial class WebApplicationConsumerAdapter : IWebApplicationConsumer
    {
        /// <summary>
        /// One logger for the class; it only receives Info messages about skipped duplicate objects
        /// and skipped permissions.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

        private readonly int _webapplicationId;
        private readonly Farm _farm;
        /// <summary>
        /// Shared by every site collection of this web application, unlike the level id map that
        /// GetSiteCollectionConsumer builds fresh on each call.
        /// </summary>
        private readonly IContextIdGenerator<LevelIdKey> _levelIdGenerator;
        /// <summary>
        /// Each site collection wraps this same consumer in its own converting adapter, so all
        /// levels end up in one place.
        /// </summary>
        private readonly IConsumer<Sit.Snapshot.Entity.Common.Level> _levelConsumer;
        /// <summary>
        /// Fed every converted site collection entity, so it sees the whole web application rather
        /// than a single site collection.
        /// </summary>
        private readonly MetricCalculator.SiteCollectionsCount.ISiteCollectionsCountCalculator _siteCollectionsCountCalculator;
        private readonly IConsumer<SiteCollection> _siteCollectionConsumer;
        /// <summary>
        /// Creates one writer context per site collection, keyed by the converted entity id.
        /// </summary>
        private readonly IContextCreationPolicy<ISiteCollectionWriter, int> _siteCollectionWriterContextCreation;
        /// <summary>
        /// Built once in the constructor, so every site collection handled here is converted with
        /// the same web application id and the same id generator.
        /// </summary>
        private readonly IConverter<SPSiteCollection, SiteCollection> _siteCollectionConverter;
        /// <summary>
        /// Queried through Get once per site collection, each time its calculators are built.
        /// </summary>
        private readonly IProvider<IList<Sit.Snapshot.Entity.Common.Anonymous>> _anonymousProvider;

        /// <summary>
        /// webApplicationId and siteCollectionIdGenerator are used as given; each of the seven
        /// other dependencies passes through IfNullElseReturn with its parameter name.
        /// </summary>
        public WebApplicationConsumerAdapter(int webApplicationId, Farm farm, IIdGenerator siteCollectionIdGenerator,
            IContextIdGenerator<LevelIdKey> levelIdGenerator, IConsumer<Sit.Snapshot.Entity.Common.Level> levelConsumer, MetricCalculator.SiteCollectionsCount.ISiteCollectionsCountCalculator siteCollectionsCountCalculator,
            IProvider<IList<Sit.Snapshot.Entity.Common.Anonymous>> anonymousProvider,
            IConsumer<SiteCollection> siteCollectionConsumer, IContextCreationPolicy<ISiteCollectionWriter, int> siteCollectionWriterContextCreation)
        {
            _webapplicationId = webApplicationId;
            _anonymousProvider = anonymousProvider.IfNullElseReturn("anonymousProvider");
            _farm = farm.IfNullElseReturn("farm");
            _levelIdGenerator = levelIdGenerator.IfNullElseReturn("levelIdGenerator");
            _levelConsumer = levelConsumer.IfNullElseReturn("levelConsumer");
            _siteCollectionsCountCalculator = siteCollectionsCountCalculator.IfNullElseReturn("siteCollectionsCountCalculator");
            _siteCollectionConsumer = siteCollectionConsumer.IfNullElseReturn("siteCollectionConsumer");
            _siteCollectionWriterContextCreation = siteCollectionWriterContextCreation.IfNullElseReturn("writerContextCreation");
            _siteCollectionConverter = CreateSiteCollectionConverter(webApplicationId, siteCollectionIdGenerator);
        }

        /// <summary>
        /// Create instance of mechanism to store data for site <paramref name="siteCollection" /> collected data.
        /// </summary>
        /// <param name="siteCollection">site collection that is going to be filled.</param>
        /// <param name="groups">all groups of site collection that is going to be filled.</param>
        /// <returns>consumer that is going to store data.</returns>
        public ISiteCollectionConsumer GetSiteCollectionConsumer(SPSiteCollection siteCollection,
            IEnumerable<SharePointGroup> groups)
        {
            // The entity is stored and counted before any writer exists; its Id is then used to
            // key the writer context below.
            var siteCollectionEntity = _siteCollectionConverter.Convert(siteCollection);
            _siteCollectionConsumer.Put(siteCollectionEntity);
            _siteCollectionsCountCalculator.Put(siteCollectionEntity);
            var metricsCalculator = default(SiteCollectionMetricCalculators);
            // A fresh map per call, so level ids registered while handling one site collection are
            // never looked up for another, even though the underlying level consumer and id
            // generator are shared.
            var levelIdKeyMap = new Dictionary<int, int>();
            var levelConsumer = CreateLevelConsumer(_levelConsumer, _levelIdGenerator, levelIdKeyMap);

            var siteCollectionWriterContext = _siteCollectionWriterContextCreation.Create(siteCollectionEntity.Id);
            metricsCalculator = CreateCalculators(siteCollectionWriterContext);
            // The share-by-link calculator receives the farm first and then the site collection
            // entity.
            metricsCalculator.ShareByLinkScCalculator.Put(_farm);
            metricsCalculator.ShareByLinkScCalculator.Put(siteCollectionEntity);
            // Groups and their memberships are written, and their consumers disposed, before the
            // caller ever receives the returned consumer.
            PutGroups(groups, siteCollectionWriterContext, metricsCalculator.EmptyGroupsCalculator,
                metricsCalculator.GroupsCountCalculator);
            PutAdministrators(siteCollection.Administrators, siteCollectionWriterContext);
            // With no root site, Guid.Empty takes the root's place in the object id map seeded
            // later.
            var rootWebSiteGuid = siteCollection.RootSite?.Id ?? Guid.Empty;
            // Each group is cast to Principal to read its Id; duplicate Ids collapse in the set,
            // which is handed to the role assignment compositor together with the separate
            // principal and group permission consumers.
            var allGroupsIds = groups.Select(t=> ((Principal)t).Id).ToHashSet();

            return CreateSiteCollectionConsumer(siteCollectionEntity, siteCollectionWriterContext, rootWebSiteGuid, allGroupsIds,
                levelConsumer, levelIdKeyMap, metricsCalculator);
        }

        /// <summary>
        /// Builds a new set of calculators for each site collection; only the empty groups and
        /// anonymous shared sites calculators are given consumers from this site collection's
        /// writer context.
        /// </summary>
        private SiteCollectionMetricCalculators CreateCalculators(ISiteCollectionWriter siteCollectionWriterContext)
        {
            var emptyGroupsCalculator = new MetricCalculator.EmptyGroups.EmptyGroupsCalculator(siteCollectionWriterContext.GetEmptyGroupIdConsumer());
            var shareByLinkScCalculator = new MetricCalculator.ShareByLinkSc.ShareByLinkScCalculator();
            var breakInheritanceScCalculator = new MetricCalculator.BreakInheritanceSiteCollectionCount.BreakInheritanceSiteCollectionCalculator(0);
            var groupsCountCalculator = new MetricCalculator.GroupsCount.GroupsCountCalculator();
            var anonymousSharedSitesCalculator = new MetricCalculator.AnonymousSharedSites.AnonymousSharedSitesCalculator(siteCollectionWriterContext.GetAnonymousSharedSitesConsumer(), _anonymousProvider.Get());
            var webSitesCountCalculator = new MetricCalculator.SitesCount.WebSitesCountCalculator();

            var siteCollectionMetricCalculators = new SiteCollectionMetricCalculators(
                groupsCountCalculator, emptyGroupsCalculator, shareByLinkScCalculator,
                breakInheritanceScCalculator, webSitesCountCalculator, anonymousSharedSitesCalculator);
            return siteCollectionMetricCalculators;
        }

        /// <summary>
        /// The group and membership consumers are both disposed when the loop ends, including when
        /// it throws. For each group, the group row is put before its memberships.
        /// </summary>
        private void PutGroups(IEnumerable<SharePointGroup> groups, ISiteCollectionWriter webWriter,
            MetricCalculator.EmptyGroups.IEmptyGroupsCalculator emptyGroupsCalculator, MetricCalculator.GroupsCount.IGroupsCountCalculator groupsCount)
        {
            using (var groupConsumer = CreateGroupConsumer(webWriter.GetGroupConsumer(), emptyGroupsCalculator, groupsCount))
            using (var membershipConsumer = CreateGroupMembershipConsumer(webWriter.GetGroupMembershipConsumer(), emptyGroupsCalculator))
                foreach (var group in groups)
                {
                    groupConsumer.Put(group);
                    // Each member becomes a (group id, member id) pair, for example group 5 with
                    // members 12 and 40 yields (5, 12) and (5, 40); Select is lazy, so the pairs
                    // are produced as the membership consumer enumerates them.
                    var groupMembership = group.Members.Select(t => new CollectGroupMembership(group.Id, t.Id));
                    membershipConsumer.Put(groupMembership);
                }
        }

        private void PutAdministrators(ICollection<Principal> administrators, ISiteCollectionWriter webWriter)
        {
            // The whole administrator collection goes in with one Put, and the consumer is
            // disposed right after.
            using (var administratorConsumer = CreateAdministratorConsumer(webWriter.GetAdministratorConsumer()))
                administratorConsumer.Put(administrators);
        }

        /// <summary>
        /// Wires the per-site-collection pipeline for everything put after groups and
        /// administrators; levelIdKeyMap here is the same instance the level consumer was built
        /// with.
        /// </summary>
        private ISiteCollectionConsumer CreateSiteCollectionConsumer(SiteCollection siteCollectionEntity,
            ISiteCollectionWriter siteCollectionWriter, Guid rootWebSiteGuid, HashSet<int> allGroupsIds,
            IConsumer<SharePoint.Audit.Services.Interfaces.StateInTime.Common.Level> levelConsumer, IDictionary<int, int> levelIdKeyMap, SiteCollectionMetricCalculators metricCalculators)
        {
            // Seeded so the root web's Guid maps to 0; this one instance is shared by the object
            // converter and both permission converters, so all three draw ids for Guids from the
            // same map.
            var objectIdGenerator = new MapContextIdGenerator<Guid>(new Dictionary<Guid, int>
            {
                {rootWebSiteGuid, 0}
            });

            // Only the writer branch is deduplicated: the calculators composed with it in
            // CreateSiteCollectionObjectConsumers receive every object, duplicates included.
            // Duplicates are judged by Id alone through ScObjectDuplicateEqualityComparer.
            var scObjectWriter = new DisposableConsumerDuplicateFilterDecorator<SPObject>(siteCollectionWriter.GetObjectConsumer(), new ScObjectDuplicateEqualityComparer());
            // A skipped duplicate is only logged; the text falls back to "SPObject" when the value
            // is null or its ToString returns null.
            scObjectWriter.DublicatedItemHasBeenDetected += (sender, e) =>
                _logger.Info(string.Format("Object {0} has been skipped while saving site collection data for {1}",
                            (e.Value?.ToString()) ?? "SPObject", siteCollectionEntity));

            var objectConsumer = CreateSiteCollectionObjectConsumers(scObjectWriter, objectIdGenerator,
                metricCalculators.BreakInheritanceScCalculator, metricCalculators.AnonymousSharedSitesCalculator,
                metricCalculators.SitesCountCalculator);

            // The principal and group permission converters both get the shared object id
            // generator and the per-site-collection level map.
            var principalPermissionConsumer = CreateSiteCollectionPrincipalPermissionConsumer(
                siteCollectionWriter.GetPrincipalPermissionConsumer(), objectIdGenerator, levelIdKeyMap);

            var userConsumer = CreateSharePointUserConsumer(siteCollectionWriter.GetUserConsumer());

            var groupPermissionConsumer = CreateSiteCollectionGroupPermissionConsumer(
                siteCollectionWriter.GetGroupPermissionConsumer(), objectIdGenerator, levelIdKeyMap);

            var roleAssignmentConsumer = CreateRoleAssignmentConsumerCompositor(allGroupsIds,
                principalPermissionConsumer, groupPermissionConsumer, levelIdKeyMap);
            // Permissions the compositor reports through this event are logged at Info with the
            // site collection and the event value; the handler does nothing else.
            roleAssignmentConsumer.RoleAssigmentWithUnregisteredLevelIdHasBeenOmitted += (sender, e) =>
                _logger.Info(string.Format("Permissions {1} for site collection {0} have been skipped",
                            siteCollectionEntity, e.Value));

            // The metrics consumer is passed along as it is, with no converter or calculator in
            // front of it.
            var metricsConsumer = siteCollectionWriter.GetMetricsConsumer();



            // The adapter bundles the level, user, object, role assignment and metrics consumers
            // with the calculator set for this site collection.
            var siteCollectionConsumer = new SharePointObjectConsumerAdapter(
                levelConsumer, userConsumer, objectConsumer, roleAssignmentConsumer,
                metricsConsumer, metricCalculators);

            return siteCollectionConsumer;
        }

        /// <summary>
        /// Collected levels go through LevelConverter, which holds both the shared id generator and
        /// this site collection's map.
        /// </summary>
        private static IConsumer<SharePoint.Audit.Services.Interfaces.StateInTime.Common.Level> CreateLevelConsumer(IConsumer<Sit.Snapshot.Entity.Common.Level> consumer, IContextIdGenerator<LevelIdKey> idGenerator,
            IDictionary<int, int> levelIdKeyMap)
        {
            var converter = CreateLevelConverter(idGenerator, levelIdKeyMap);
            return new ConsumerAdapter<SharePoint.Audit.Services.Interfaces.StateInTime.Common.Level, Sit.Snapshot.Entity.Common.Level>(consumer, converter);
        }

        /// <summary>
        /// Each group is converted once, then the same SPGroup row goes to the writer, the empty
        /// groups calculator and the groups count calculator; the calculators are wrapped in
        /// ConsumerDisposeAdapter so they fit the disposable compositor.
        /// </summary>
        private static IDisposableConsumer<SharePointGroup> CreateGroupConsumer(IDisposableConsumer<Sit.Snapshot.Entity.SiteCollection.SPGroup> consumer, MetricCalculator.EmptyGroups.IEmptyGroupsCalculator emptyGroupsCalculator, MetricCalculator.GroupsCount.IGroupsCountCalculator groupsCount)
        {
            var converter = CreateGroupConverter();
            return new DisposableConsumerAdapter<SharePointGroup, Sit.Snapshot.Entity.SiteCollection.SPGroup>(
                new DisposableConsumerCompositor<Sit.Snapshot.Entity.SiteCollection.SPGroup>(consumer, new ConsumerDisposeAdapter<Sit.Snapshot.Entity.SiteCollection.SPGroup>(emptyGroupsCalculator), new ConsumerDisposeAdapter<Sit.Snapshot.Entity.SiteCollection.SPGroup>(groupsCount)),
                converter);
        }

        /// <summary>
        /// Membership rows reach the writer and the empty groups calculator, the same calculator
        /// instance that already received the groups.
        /// </summary>
        private static IDisposableConsumer<CollectGroupMembership> CreateGroupMembershipConsumer(IDisposableConsumer<SPGroupMembership> consumer, MetricCalculator.EmptyGroups.IEmptyGroupsCalculator emptyGroupsCalculator)
        {
            var converter = CreateGroupMembershipConverter();
            return new DisposableConsumerAdapter<CollectGroupMembership, SPGroupMembership>(
                new DisposableConsumerCompositor<SPGroupMembership>(consumer, new ConsumerDisposeAdapter<SPGroupMembership>(emptyGroupsCalculator)),
                converter);
        }

        private static IDisposableConsumer<Principal> CreateAdministratorConsumer(IDisposableConsumer<Sit.Snapshot.Entity.SiteCollection.Administrator> consumer)
        {
            var converter = CreateAdministratorConverter();
            return new DisposableConsumerAdapter<Principal, Sit.Snapshot.Entity.SiteCollection.Administrator>(consumer, converter);
        }

        /// <summary>
        /// The passed consumer is replaced by a compositor feeding the writer plus the break
        /// inheritance, anonymous shared sites and sites count calculators; conversion from the
        /// collected object happens once, in front of all four.
        /// </summary>
        private static IDisposableConsumer<Object> CreateSiteCollectionObjectConsumers(
            IDisposableConsumer<SPObject> consumer, IContextIdGenerator<Guid> idGenerator,
            MetricCalculator.BreakInheritanceSiteCollectionCount.IBreakInheritanceSiteCollectionCalculator breakInheritanceSiteCollectionCalculator, MetricCalculator.AnonymousSharedSites.IAnonymousSharedSitesCalculator anonymousSharedSitesCalculator,
            MetricCalculator.SitesCount.IWebSitesCountCalculator webSitesCountCalculator)
        {
            var converter = CreateObjectConverter(idGenerator);
            consumer = new DisposableConsumerCompositor<SPObject>(consumer,
                new ConsumerDisposeAdapter<SPObject>(breakInheritanceSiteCollectionCalculator),
                new ConsumerDisposeAdapter<SPObject>(anonymousSharedSitesCalculator),
                new ConsumerDisposeAdapter<SPObject>(webSitesCountCalculator));
            return new DisposableConsumerAdapter<Object, SPObject>(consumer, converter);
        }

        /// <summary>
        /// Same shape as the group permission factory below: one converter holding the shared id
        /// generator and level map in front of a writer consumer.
        /// </summary>
        private static IDisposableConsumer<CollectPrincipalPermission> CreateSiteCollectionPrincipalPermissionConsumer(
            IDisposableConsumer<PrincipalPermissions> consumer, IContextIdGenerator<Guid> idGenerator,
            IDictionary<int, int> levelIdKey)
        {
            var converter = CreatePrincipalPermissionConverter(idGenerator, levelIdKey);
            return new DisposableConsumerAdapter<CollectPrincipalPermission, PrincipalPermissions>(consumer, converter);
        }

        private static IDisposableConsumer<CollectPrincipalPermission> CreateSiteCollectionGroupPermissionConsumer(
            IDisposableConsumer<SPGroupPermission> consumer, IContextIdGenerator<Guid> idGenerator,
            IDictionary<int, int> levelIdKey)
        {
            var converter = CreateGroupPermissionConverter(idGenerator, levelIdKey);
            return new DisposableConsumerAdapter<CollectPrincipalPermission, SPGroupPermission>(consumer, converter);
        }

        /// <summary>
        /// The constructor takes the level map second, ahead of both permission consumers, unlike
        /// this method's parameter order.
        /// </summary>
        private static RoleAssignmentConsumerCompositor CreateRoleAssignmentConsumerCompositor(HashSet<int> allGroupsIds,
            IDisposableConsumer<CollectPrincipalPermission> principalPermissionConsumer,
            IDisposableConsumer<CollectPrincipalPermission> groupPermissionConsumer,
            IDictionary<int, int> levelIdKeyMap) =>

            new RoleAssignmentConsumerCompositor(allGroupsIds, levelIdKeyMap, principalPermissionConsumer, groupPermissionConsumer);

        /// <summary>
        /// Users go through a dedicated adapter rather than the generic DisposableConsumerAdapter
        /// used for the other row types.
        /// </summary>
        private static ISharePointUserConsumer CreateSharePointUserConsumer(IDisposableConsumer<SPUser> consumer)
        {
            var converter = CreateSharePointUserConverter();
            return new SharePointUserConsumerAdapter(consumer, converter);
        }


        //converters

        private static IConverter<SharePoint.Audit.Services.Interfaces.StateInTime.Common.Level, Sit.Snapshot.Entity.Common.Level> CreateLevelConverter(
            IContextIdGenerator<LevelIdKey> idGenerator, IDictionary<int, int> levelIdKeyMap) =>
            new LevelConverter(idGenerator, levelIdKeyMap);

        private static IConverter<SharePointGroup, Sit.Snapshot.Entity.SiteCollection.SPGroup> CreateGroupConverter() =>
            new GroupConverter();

        private static IConverter<CollectGroupMembership, SPGroupMembership> CreateGroupMembershipConverter() =>
            new GroupMembershipConverter();

        private static IConverter<Principal, Sit.Snapshot.Entity.SiteCollection.Administrator> CreateAdministratorConverter() =>
            new AdministratorConverter();

        private static IConverter<Object, SPObject> CreateObjectConverter(IContextIdGenerator<Guid> idGenerator) =>
            new ObjectConverter(idGenerator);

        private static IConverter<CollectPrincipalPermission, PrincipalPermissions> CreatePrincipalPermissionConverter(
            IContextIdGenerator<Guid> idGenerator, IDictionary<int, int> levelIdKey) =>
            new PrincipalPermissionConverter(idGenerator, levelIdKey);

        private static IConverter<CollectPrincipalPermission, SPGroupPermission> CreateGroupPermissionConverter(
            IContextIdGenerator<Guid> idGenerator, IDictionary<int, int> levelIdKey) =>
            new GroupPermissionConverter(idGenerator, levelIdKey);

        /// <summary>
        /// Called only from the constructor; the first argument is always passed as 0.
        /// </summary>
        private static IConverter<SPSiteCollection, SiteCollection> CreateSiteCollectionConverter(int webApplicationId, IIdGenerator idGenerator) =>
            new SiteCollectionConverter(0, webApplicationId, idGenerator);

        private static IConverter<Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals.SharePointUser, Sit.Snapshot.Entity.SiteCollection.SPUser> CreateSharePointUserConverter() =>
            new SharePointUserConverter();

        /// <summary>
        /// Equality and hashing both rest on Id alone, so two distinct SPObject instances with Id 7
        /// count as one and the second is filtered out of the writer.
        /// </summary>
        private class ScObjectDuplicateEqualityComparer : IEqualityComparer<SPObject>
        {
            public bool Equals(SPObject x, SPObject y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x is null || y is null) return false;
                return x.Id == y.Id;
            }

            /// <summary>
            /// A null object hashes to -1, and Equals treats null as equal only to null.
            /// </summary>
            public int GetHashCode(SPObject obj) => obj?.Id ?? -1;
        }
    }

}
