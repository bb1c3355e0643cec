/*
 * Turns collected site data into snapshot records. GetWebConsumer handles one site: it converts
 * the site, records it with the site collection consumer and the count calculator, and opens a
 * writer for that site collection through the creation policy. It then writes administrators,
 * groups with their memberships and the sharing-domain lists. Last, it hands the writer to a
 * WebConsumerAdapter along with factories that build per-web consumers for content objects and
 * sharing links. The principal, object-path and permission-level generators are shared by every
 * site collection. Generators created inside GetWebConsumer are shared only by the groups, content
 * and sharing links of that one site collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter {
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Consumer;
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Common.IdGenerator;
    using Ellavan.O365.Spa.Sit.Collect.Consumer;
    using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
    using Ellavan.O365.Spa.Sit.MetricCalculator;
    using Ellavan.O365.Spa.Sit.MetricCalculator.BreakInheritance;
    using Ellavan.O365.Spa.Sit.MetricCalculator.ObjectTypeCount;
    using Ellavan.O365.Spa.Sit.MetricCalculator.SiteCollectionMetric;
    using Ellavan.O365.Spa.Sit.MetricCalculator.SiteCollectionsCount;
    using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter;
    using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
    using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator;
    using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext;
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
    using Ellavan.O365.Spa.Sit.Snapshot.Writer;
    using global::Common.Logging;
    using SharingLink = Ellavan.O365.Spa.Sit.Collect.ObjectModel.SharingLink;
    using Principal = Ellavan.O365.Spa.Sit.Collect.ObjectModel.Principal;
    using SnapshotSharingLink = Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection.SharingLink;
    using SpoGroupMembership = Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity.SpoGroupMembership;
    using SnapshotSpoGroupMembership = Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection.SpoGroupMembership;
    internal partial class SiteCollectionConsumerAdapter : ISiteCollectionConsumer, IDisposable {
        /// <summary>
        /// Records duplicated groups or objects and sharing links with unknown invitees at Info
        /// level; no item is rejected through it.
        /// </summary>
        static readonly ILog log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Built once in the private constructor, so every site passed to PutSiteCollection goes
        /// through the same converter instance and its IdGeneratorInterlocked.
        /// </summary>
        private readonly IConverter<Site, SiteCollection> converter;
        /// <summary>
        /// Stored without a check and used only as the first argument of each SharingLinkConverter.
        /// </summary>
        private readonly int dataSourceId;
        /// <summary>
        /// One generator for the adapter's whole lifetime. The administrator, group-membership,
        /// principal-permission and sharing-link converters all draw from it, so a principal maps
        /// through the same generator in every site collection.
        /// </summary>
        private readonly IContextIdGenerator<long> principalContextIdGenerator;
        /// <summary>
        /// Passed only to SharingLinkConsumerAdapter, together with the site collection id.
        /// </summary>
        private readonly IContextIdGeneratorPerSiteCollection<string> objectPathContextGeneratorPerSiteCollection;
        /// <summary>
        /// Fed by PutSiteCollection and read by PutSpoMetrics, so it holds every site converted by
        /// this instance.
        /// </summary>
        private readonly ISiteCollectionsCountCalculator siteCollectionsCountCalculator;
        private readonly ISnapshotWriter snapshotWriter;
        /// <summary>
        /// Produces the ISiteCollectionWriter for a site collection, keyed by the converted
        /// SiteCollection.Id.
        /// </summary>
        private readonly IContextCreationPolicy<ISiteCollectionWriter, int> writerDataPolicy;
        private readonly IDisposableConsumer<SpoWebPermissionLevel> spoPermissionLevelWruterConsumer;
        private readonly IContextIdGenerator<SpoWebIdPermissionLevelId> spoPermissoinLevelContextIdGenerator;
        private bool isConsumingCompleted;
        private readonly IDisposableConsumer<SiteCollection> siteCollectionConsumer;
        /// <summary>
        /// Receives each web's principals before that web's sharing links are converted. It is also
        /// handed to WebConsumerAdapter.
        /// </summary>
        private readonly ISiteCollectionPrincipalsConsumer siteCollectionPriciaplConsumerForGeneratePath;

        /// <summary>
        /// Chains to the private constructor first, so converter and siteCollectionsCountCalculator
        /// exist before the injected dependencies are stored. Each reference argument passes
        /// through Throw.IfNullElseReturn before it is kept.
        /// </summary>
        public SiteCollectionConsumerAdapter(int dataSourceId, IContextIdGenerator<long> principalIdGenerator,
            IContextIdGeneratorPerSiteCollection<string> objectPathIdGenerator,
            ISiteCollectionPrincipalsConsumer siteCollectionPriciaplConsumerForGeneratePath,
            IDisposableConsumer<SiteCollection> siteCollectionConsumer,
            IContextCreationPolicy<ISiteCollectionWriter, int> writerDataPolicy,
            IDisposableConsumer<SpoWebPermissionLevel> spoPermissionLevelWruterConsumer,
            IContextIdGenerator<SpoWebIdPermissionLevelId> permissionLevelIdProvider,
            ISnapshotWriter snapshotWriter) : this() {
            this.dataSourceId = dataSourceId;
            this.principalContextIdGenerator = Throw.IfNullElseReturn(principalIdGenerator, nameof(principalIdGenerator));
            this.objectPathContextGeneratorPerSiteCollection = Throw.IfNullElseReturn(objectPathIdGenerator, nameof(objectPathIdGenerator));
            this.siteCollectionPriciaplConsumerForGeneratePath = Throw.IfNullElseReturn(siteCollectionPriciaplConsumerForGeneratePath, nameof(siteCollectionPriciaplConsumerForGeneratePath));
            this.spoPermissionLevelWruterConsumer = Throw.IfNullElseReturn(spoPermissionLevelWruterConsumer, nameof(spoPermissionLevelWruterConsumer));
            this.snapshotWriter = Throw.IfNullElseReturn(snapshotWriter, nameof(snapshotWriter));
            this.siteCollectionConsumer = Throw.IfNullElseReturn(siteCollectionConsumer, nameof(siteCollectionConsumer));
            this.writerDataPolicy = Throw.IfNullElseReturn(writerDataPolicy, nameof(writerDataPolicy));
            this.spoPermissionLevelWruterConsumer = Throw.IfNullElseReturn(spoPermissionLevelWruterConsumer, nameof(spoPermissionLevelWruterConsumer));
            this.spoPermissoinLevelContextIdGenerator = Throw.IfNullElseReturn(permissionLevelIdProvider, nameof(permissionLevelIdProvider));
        }

        /// <summary>
        /// Creates the parts that are not injected: one SiteCollectionConverter, whose
        /// IdGeneratorInterlocked is seeded with 0, and one count calculator.
        /// </summary>
        private SiteCollectionConsumerAdapter() {
            this.converter = new SiteCollectionConverter(
                new IdGeneratorInterlocked(0),
                0);
            this.siteCollectionsCountCalculator = new SiteCollectionsCountCalculator();
        }

        /// <summary>
        /// PutSiteCollection must run first, because the writer is created from the converted
        /// SiteCollection.Id. If any write step throws before Detach, the wrapper's callback
        /// disposes the writer; on success the writer goes to WebConsumerAdapter.
        /// </summary>
        public IWebConsumer GetWebConsumer(Site site, IEnumerable<SharePointGroup> sharePointGroups) {
            this.PutSiteCollection(site, out var siteCollection);
            var siteCollectionWriter = this.writerDataPolicy.Create(siteCollection.Id);
            using (var siteCollectionCommon = new CustomResourceWrapper<ISiteCollectionWriter>(
                siteCollectionWriter,
                (webConsumer, stop) => {
                    webConsumer.Dispose();
                })) {
                // A fresh calculator for each site collection keeps item and break-inheritance
                // counts from mixing between site collections.
                var siteCollectionMetricCalculator = RecreateSiteCollectionMetricsCalculator();
                // Starts again at 0 for each site collection. Only the sharing-link converters
                // built for this site collection use it.
                var groupIdGenerator = new IdGeneratorInterlocked(0);
                // The same instance is given to the group converters, the content and permission
                // converters and the sharing-link converter. A given item therefore gets one
                // context id across all the record kinds of this site collection.
                var breakInheriteanceItemIdGeneartor = new ContextIdGenerator<long>();
                // Seeded so that the root web's path already maps to 0 before any content or
                // sharing link asks for an id.
                var objectPathGenerator = new ContextIdGenerator<string>(
                    new Dictionary<string, int>() {
                        { site.RootWeb, 0 }
                    });
                // Administrators are written straight to the writer; the steps below go through
                // the wrapper's Get.
                WriteSiteCollectionPrincipalsWhileSecuringDuringGroupMembership(site.Administrators, siteCollectionWriter);

                // Group rows are written before any content, so their ids come from
                // breakInheriteanceItemIdGeneartor before the permission converters use it.
                WriteGroupWithGroupMembershiips(siteCollection, sharePointGroups, siteCollectionCommon.Get(), breakInheriteanceItemIdGeneartor);
                WriteSiteCollectionSharingDomains(site, siteCollectionCommon.Get());

                // The lambdas capture the per-site-collection generators and calculator and run
                // when WebConsumerAdapter asks for a web's consumers. The set of known group ids
                // is rebuilt from sharePointGroups on each call of the content lambda.
                return new WebConsumerAdapter(siteCollection.Id, siteCollectionCommon.Detach(), siteCollectionMetricCalculator, spoPermissionLevelWruterConsumer,
                (web, siteContentWriter) => BuildSpoObjectConsumer(web, siteContentWriter, siteCollection, siteCollectionMetricCalculator,
                    sharePointGroups.Select(x => x.Id).ToHashSet(), breakInheriteanceItemIdGeneartor, objectPathGenerator),
                (web, shareingLinkWriter) => BuildSharingLinkConsumer(web, shareingLinkWriter, siteCollection, groupIdGenerator,
                    breakInheriteanceItemIdGeneartor, objectPathGenerator, siteCollectionPriciaplConsumerForGeneratePath),
                siteCollectionPriciaplConsumerForGeneratePath, objectPathGenerator, breakInheriteanceItemIdGeneartor);
            }
        }
        /// <summary>
        /// Builds CommonMetrics from the count of every site put so far and hands it to the common
        /// snapshot writer. Called after the last site, it covers all of them.
        /// </summary>
        private void PutSpoMetrics() {
            var metrics = new CommonMetrics(
                this.siteCollectionsCountCalculator.Calculate());
            this.snapshotWriter.GetCommonSnapshotWriter().SetCommonMetrics(metrics);
        }
        /// <summary>
        /// Sends the same converted SiteCollection to the downstream consumer and to the count
        /// calculator. The out parameter returns it so the caller can read its Id.
        /// </summary>
        private void PutSiteCollection(Site site, out SiteCollection sharepointSiteCollection) {
            sharepointSiteCollection = this.converter.Convert(site);
            this.siteCollectionConsumer.Put(sharepointSiteCollection);
            this.siteCollectionsCountCalculator.Put(sharepointSiteCollection);
        }

        /// <summary>
        /// Groups go through a duplicate filter keyed on SpoGroup.Id, so a second group with the
        /// same Id is logged rather than written. Memberships are flattened: a group with three
        /// members yields three SpoGroupMembership items. The negative-id decorator wraps the
        /// converting adapter, so a member with a negative Id is dropped before
        /// SpoGroupMembershipConverter asks any generator for an id.
        /// </summary>
        private void WriteGroupWithGroupMembershiips(SiteCollection sharepointSiteCollection,
            IEnumerable<SharePointGroup> sharepointGroups,
            ISiteCollectionWriter siteCollectionWriter,
            IContextIdGenerator<long> breakInheritanceItemIdGenerator) {
            var groupCosnumer = new DisposableConsumerDuplicateFilterDecorator<SpoGroup>(siteCollectionWriter.GetSpoGroupsConsumer(),
                new SpoGroupEqualitComparer());
            groupCosnumer.DublicatedItemHasBeenDetected += (o, item) => log.Info($"Duplicated item '{item.Value?.ToString() ?? "null"}' found - {sharepointSiteCollection.ToString()}");
            var groupConsumer = new ConsumerAdapter<SharePointGroup, SpoGroup>(groupCosnumer,
                    new SpoGroupConverter(breakInheritanceItemIdGenerator));
            groupConsumer.Put(sharepointGroups);
            var spoGroupToSiteGroupShipConsumer = new ConsumerAdapter<SpoGroupMembership, SnapshotSpoGroupMembership>(
                siteCollectionWriter.GetSpoGroupMembershipConsumer(),
                new SpoGroupMembershipConverter(breakInheritanceItemIdGenerator,
                    this.principalContextIdGenerator));
            var spoGroupMebershipConsumer = new SpoGroupMembershipConsumerExceptNegativeIdDecorator(spoGroupToSiteGroupShipConsumer);
            spoGroupMebershipConsumer.Put(sharepointGroups
                .SelectMany(group => group
                    .Members
                    .Select(principal => new SpoGroupMembership(principal, group))));
        }

        /// <summary>
        /// Creates the site collection metrics calculator.
        /// </summary>
        /// <returns>the newly constructed calculator object.</returns>
        private ISiteCollectionMetricCalculator RecreateSiteCollectionMetricsCalculator() {
            // Counts file, folder and plain list items separately. The break-inheritance counter
            // is seeded with 0.
            return new SiteCollectionMetricCalculator(
                new ObjectTypeCountCalculator(SpoObjectType.ListItemFile),
                new ObjectTypeCountCalculator(SpoObjectType.ListItemFolder),
                new ObjectTypeCountCalculator(SpoObjectType.ListItem),
                new BreakInheritanceSiteCollectionCalculator(0));
        }
        /// <summary>
        /// Each list consumer is disposed by its using block right after its list is put, the allow
        /// list before the block list.
        /// </summary>
        private void WriteSiteCollectionSharingDomains(Site site, ISiteCollectionWriter siteCollectionWriter) {
            using (var sharingDomainsAllowListConsumer = siteCollectionWriter.GetSharingDomainAllowListConsumer())
                sharingDomainsAllowListConsumer.Put(site.SharingAllowedDomainList);
            using (var sharingDomainsBlockListConsumer = siteCollectionWriter.GetSharingDomainBlockListConsumer())
                sharingDomainsBlockListConsumer.Put(site.SharingBlockedDomainList);
        }
        /// <summary>
        /// The negative-id decorator sits outside the converting adapter. A principal with Id -1,
        /// for example, is skipped before AdministratorConverter calls principalContextIdGenerator,
        /// so it neither gets an id nor is written.
        /// </summary>
        private void WriteSiteCollectionPrincipalsWhileSecuringDuringGroupMembership(IEnumerable<Principal> administraors, ISiteCollectionWriter siteCollectionWriter) {
            using (var adminsDisposalbeConsumer = siteCollectionWriter.GetAdministratorsConsumer()) {
                var administratorConsumer = new PrincipalConsumerExceptNegativeIdDecorator(
                    new ConsumerAdapter<Principal, int>(adminsDisposalbeConsumer, new AdministratorConverter(principalContextIdGenerator)));
                administratorConsumer.Put(administraors);
            }
        }
        /// <summary>
        /// Each SiteContentObject goes first to the object consumer, which writes it and feeds the
        /// metrics, and then to the role-assignment consumer, in the order of the array.
        /// </summary>
        private IConsumer<SiteContentObject> BuildSpoObjectConsumer(Web web, ISiteCollectionWriter siteCollectionWriter, SiteCollection siteCollection,
            ISiteCollectionMetricCalculator siteCollectionMetricCalculator,
            HashSet<long> contextIdGenerator,
            IContextIdGenerator<long> breakInheritanceItemContextIdGenerator,
            IContextIdGenerator<string> objectPathContextGenerator) {
            var spoObjectConsumer = this.BuildSpoObjectWithRoleAssigmentConsumer(siteCollectionWriter, siteCollection, siteCollectionMetricCalculator, objectPathContextGenerator);
            var roleAssigmentConsumer = this.BuildRoleAssigmentConsumerForIndividualPrincipalsAndSpoGroups(web, siteCollectionWriter, contextIdGenerator, breakInheritanceItemContextIdGenerator, objectPathContextGenerator);

            return new ConsumerCompositor<SiteContentObject>(new[] { spoObjectConsumer,
                roleAssigmentConsumer });
        }
        /// <summary>
        /// Registers the web's principals with siteCollectionPrincipalsConsumer before building the
        /// converter, so they are recorded before any link of this web is put. Membership rows go
        /// through SharingLinkConsumerAdapter, which raises UnknownInviteesDetectedEvent for links
        /// whose invitees it cannot resolve; here that is only logged.
        /// </summary>
        private IConsumer<SharingLink> BuildSharingLinkConsumer(Web web,
            ISiteCollectionWriter siteCollectionWriter,
            SiteCollection siteCollection,
            IIdGenerator breakInheritanceItemContextIdGeneartor,
            ISharingLinkContextIdGenerator<long> breakInheritanceItemWithSharingLinkContextIdGenerator,
            ISharingLinkContextIdGenerator<string> objectPathGenerator,
            ISiteCollectionPrincipalsConsumer siteCollectionPrincipalsConsumer) {

            siteCollectionPrincipalsConsumer.Put(siteCollection.Id, web.Principals);
            var sharingLinkMembershipConsumer = new SharingLinkConsumerAdapter(siteCollection.Id,
                this.principalContextIdGenerator,
                this.objectPathContextGeneratorPerSiteCollection,
                siteCollectionWriter.GetSharingLinkMembershipConsumer());
            sharingLinkMembershipConsumer.UnknownInviteesDetectedEvent += (o, error) => log.Info($"SharingLink Item Id {error.LinkId} with unknown invitees. - {siteCollection.ToString()}");
            var consumer = siteCollectionWriter.GetSharingLinkConsumer();
            var converter = new SharingLinkConverter(
                this.dataSourceId,
                web.Id,
                breakInheritanceItemContextIdGeneartor,
                breakInheritanceItemWithSharingLinkContextIdGenerator,
                this.principalContextIdGenerator,
                objectPathGenerator,
                this.spoPermissoinLevelContextIdGenerator,
                sharingLinkMembershipConsumer);
            var siteCollectionGroupsLinkConsumer = new ConsumerAdapter<AvailableLinkWithSharingObjectId, SnapshotSharingLink>(
                consumer, converter);

            // Each collected SharingLink is split into one item per available link, each paired
            // with the SharingDocId. For AvailableLinks [a, null, b] the result is two items, for
            // a and b. A null SharingLink or null AvailableLinks gives an empty sequence, so
            // nothing is written.
            var granularConsumer = new ConsumerManyAdapter<SharingLink, AvailableLinkWithSharingObjectId>(siteCollectionGroupsLinkConsumer,
                new ConverterFunction<SharingLink, IEnumerable<AvailableLinkWithSharingObjectId>>((add) =>
                       add?.AvailableLinks
                          ?.Where(x => x != null)?.Select(x => new AvailableLinkWithSharingObjectId(add.SharingDocId, x))
                          ?? Enumerable.Empty<AvailableLinkWithSharingObjectId>()));
            return granularConsumer;
        }

        /// <summary>
        /// The writer's object consumer and the metrics calculator sit behind one duplicate filter
        /// keyed on SpoObject.Id. An object repeated within this consumer is therefore neither
        /// written nor counted twice. The filter compares converted SpoObjects, so duplicates are
        /// detected after SpoObjectConverter has run.
        /// </summary>
        private IConsumer<SiteContentObject> BuildSpoObjectWithRoleAssigmentConsumer(ISiteCollectionWriter siteCollectionWriter, SiteCollection siteCollection,
            ISiteCollectionMetricCalculator siteCollectionMetricCalculator, IContextIdGenerator<string> objectPathIdGenerator) {
            var content = new ConsumerCompositor<SpoObject>(new IConsumer<SpoObject>[] { siteCollectionWriter.GetSpoObjectConsumer(), siteCollectionMetricCalculator });

            var spoSpoObjectToContentConsumer = new ConsumerDuplicateFilterDecorator<SpoObject>(content, new SpoObjectEqualityComparer());
            spoSpoObjectToContentConsumer.DublicatedItemHasBeenDetected += (o, item) => log.Info($"Duplicated item '{item.Value?.ToString() ?? "null"}' found - {siteCollection.ToString()}");
            var spocontentConsumer = new ConsumerAdapter<SiteContentObject, SpoObject>(
                spoSpoObjectToContentConsumer,
                new SpoObjectConverter(0, objectPathIdGenerator));
            return spocontentConsumer;
        }

        /// <summary>
        /// Group and individual permissions go to separate writer consumers. Both converters share
        /// the per-site-collection object-path generator and the adapter-wide permission-level
        /// generator. Only the group converter uses the break-inheritance generator, and only the
        /// individual converter uses the principal generator.
        /// </summary>
        private IConsumer<SiteContentObject> BuildRoleAssigmentConsumerForIndividualPrincipalsAndSpoGroups(Web web, ISiteCollectionWriter siteCollectionWriter,
            HashSet<long> knownGroupsOfSiteCollection,
            IContextIdGenerator<long> breakInheritanceItemContextIdGenerator, IContextIdGenerator<string> objectPathIdGenerator) {
            var spoGroupPermissonWriterConsumer = siteCollectionWriter.GetSpoGroupPermissionConsumer();
            var spoGroupPermissionConsumer = new ConsumerAdapter<SpoObjectRoleAssigment, SpoGroupPermission>(
                spoGroupPermissonWriterConsumer,
                new SpoGroupPermissionConverter(breakInheritanceItemContextIdGenerator, objectPathIdGenerator, this.spoPermissoinLevelContextIdGenerator));

            var principalPermissonWriterConsumer = siteCollectionWriter.GetPrincipalPermissionConsumer();
            var individualPermissonConsumer = new ConsumerAdapter<SpoObjectRoleAssigment, PrincipalPermission>(
                principalPermissonWriterConsumer,
                new PrinicpalPermissionConverter(this.principalContextIdGenerator, objectPathIdGenerator, this.spoPermissoinLevelContextIdGenerator));

            return new RoleAssigmentConsumerAdapter(knownGroupsOfSiteCollection, web, spoGroupPermissionConsumer, individualPermissonConsumer);
        }

        /// <summary>
        /// Drops principals with a negative Id; all others are passed on unchanged.
        /// </summary>
        private sealed class PrincipalConsumerExceptNegativeIdDecorator : IConsumer<Principal> {
            private readonly IConsumer<Principal> consumer;

            public PrincipalConsumerExceptNegativeIdDecorator(IConsumer<Principal> consumer) {
                this.consumer = Throw.IfNullElseReturn(consumer, nameof(consumer));
            }

            /// <summary>
            /// Reads item.Id directly, so a null item throws.
            /// </summary>
            public void Put(Principal item) {
                if (item.Id < 0) {
                    return;
                }
                this.consumer.Put(item);
            }

            public void Put(IEnumerable<Principal> items) {
                foreach (var item in items) {
                    this.Put(item);
                }
            }
        }

        /// <summary>
        /// Drops memberships whose member has a negative Id; the group is not checked.
        /// </summary>
        private sealed class SpoGroupMembershipConsumerExceptNegativeIdDecorator : IConsumer<SpoGroupMembership> {
            private readonly IConsumer<SpoGroupMembership> consumer;

            public SpoGroupMembershipConsumerExceptNegativeIdDecorator(IConsumer<SpoGroupMembership> consumer) {
                this.consumer = Throw.IfNullElseReturn(consumer, nameof(consumer));
            }

            public void Put(SpoGroupMembership item) {
                if (item.Member.Id < 0) {
                    return;
                }
                this.consumer.Put(item);
            }

            public void Put(IEnumerable<SpoGroupMembership> items) {
                foreach (var item in items) {
                    this.Put(item);
                }
            }
        }

        /// <summary>
        /// Two groups are equal when their Ids match. A null group equals only another null and
        /// hashes to -1.
        /// </summary>
        private sealed class SpoGroupEqualitComparer : IEqualityComparer<SpoGroup> {
            public bool Equals(SpoGroup x, SpoGroup y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null || y == null) {
                    return false;
                }
                return x.Id == y.Id;
            }

            public int GetHashCode(SpoGroup obj) {
                if (obj == null) {
                    return -1;
                }
                // Using the Id as the hash keeps it consistent with Equals.
                return obj.Id;
            }
        }

        /// <summary>
        /// Same rule as for groups: equality and hash both come from SpoObject.Id, and null hashes
        /// to -1.
        /// </summary>
        private sealed class SpoObjectEqualityComparer : IEqualityComparer<SpoObject> {
            public bool Equals(SpoObject x, SpoObject y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null || y == null) {
                    return false;
                }
                return x.Id == y.Id;
            }

            public int GetHashCode(SpoObject obj) {
                if (obj == null) {
                    return -1;
                }
                return obj.Id;
            }
        }

        /// <summary>
        /// Routes every role assignment of a content object either to the group-permission consumer
        /// or to the individual-permission consumer. The choice depends on whether its principal id
        /// is one of the site collection's known group ids.
        /// </summary>
        private class RoleAssigmentConsumerAdapter : IConsumer<SiteContentObject> {
            private readonly HashSet<long> knownGroupsOfSiteCollection;
            private readonly Web web;
            private readonly IConsumer<SpoObjectRoleAssigment> spoGroupPermissionRoleAssigmentConsumer;
            private readonly IConsumer<SpoObjectRoleAssigment> individualPermissionRoleAssigmentConsumer;

            public RoleAssigmentConsumerAdapter(HashSet<long> knownGroupsOfSiteCollection,
                Web web,
                IConsumer<SpoObjectRoleAssigment> spoGroupPermissionRoleAssigmentConsumer,
                IConsumer<SpoObjectRoleAssigment> individualPermissionRoleAssigmentConsumer) {
                this.knownGroupsOfSiteCollection = knownGroupsOfSiteCollection;
                this.web = web;
                this.spoGroupPermissionRoleAssigmentConsumer = spoGroupPermissionRoleAssigmentConsumer;
                this.individualPermissionRoleAssigmentConsumer = individualPermissionRoleAssigmentConsumer;
            }

            /// <summary>
            /// With known groups {5, 7}, an assignment to principal 5 goes to the group consumer,
            /// one to principal 12 goes to the individual consumer and one to principal -1 is
            /// skipped. The negative check runs first, so a negative id is never looked up in the
            /// set.
            /// </summary>
            public void Put(SiteContentObject item) {
                var roleAssigments = item.RoleAssignments
                    .Select(roleAssigment => new SpoObjectRoleAssigment(this.web, item, roleAssigment));
                foreach (var permissionItem in roleAssigments) {
                    if (permissionItem.RoleAssigment.PrincipalId < 0) {
                        continue;
                    }

                    if (this.knownGroupsOfSiteCollection.Contains(permissionItem.RoleAssigment.PrincipalId)) {
                        this.spoGroupPermissionRoleAssigmentConsumer.Put(permissionItem);
                    } else {
                        this.individualPermissionRoleAssigmentConsumer.Put(permissionItem);
                    }
                }
            }

            public void Put(IEnumerable<SiteContentObject> items) {
                foreach (var item in items) {
                    this.Put(item);
                }
            }
        }
    }
}
