/*
 * Builds a permission-risk index for a snapshot in two passes over every site collection whose
 * lock status is not NoAccess. Index opens one snapshot writer and one reader for the whole run
 * and binds the risk expert factory to that reader. The first pass evaluates sharing links, group
 * permissions and root objects of each site collection against one shared risk graph, writes the
 * root-object results, and records which site collections produced anything. The second pass
 * revisits only the recorded site collections and builds and writes object clusters limited to the
 * recorded ids. The dictionary filled by the first pass is the only state handed to the second, so
 * the passes must run in that order.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexWriter;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection.Decorator;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.Tenant;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.RiskGraph;
using Common.Logging;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Indexer.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks
{
	class RiskAlgorithm : IRiskIndexer
	{
        /// <summary>
        /// Shared by all instances; the constructor copies it into Logger, whose public setter lets
        /// a caller swap it afterwards.
        /// </summary>
        private static readonly ILog staticLogger = LogManager.GetCurrentClassLogger();
        public ILog Logger { get; set; }

        /// <summary>
        /// Each creation policy is called once per Index run, and the created reader and writer
        /// live only for that run.
        /// </summary>
        private readonly ICreationPolicy<ISnapshotReader> snapshotReaderCreationPolicy;
        private readonly ICreationPolicy<ISnapshotWriter> snapshotWriterCreationPolicy;
        /// <summary>
        /// Used only in the first pass, where it goes to every RootObjectIndexer.
        /// </summary>
        private readonly bool reportSharingLinksOnly;
        /// <summary>
        /// Used only in the second pass, where it goes to the cluster filter decorator.
        /// </summary>
        private readonly bool reportNoOwnerOnly;
        private readonly IContextCreationPolicy<IRiskExpertFactory, ISnapshotReader> riskExpertFactoryCreationPolicy;

		/// <summary>
		/// The three policies are checked with Throw.IfNullElseReturn, while the flags are not
		/// checked. reportNoOwnerOnly comes before reportSharingLinksOnly here, the reverse of the
		/// field order, so callers must pass them in this order.
		/// </summary>
		public RiskAlgorithm(
            ICreationPolicy<ISnapshotReader> snapshotReaderCreationPolicy,
            ICreationPolicy<ISnapshotWriter> snapshotWriterCreationPolicy,
            IContextCreationPolicy<IRiskExpertFactory, ISnapshotReader> riskExpertFactoryCreationPolicy,
            bool reportNoOwnerOnly, bool reportSharingLinksOnly)
        {
            this.snapshotReaderCreationPolicy = Throw.IfNullElseReturn(snapshotReaderCreationPolicy, nameof(snapshotReaderCreationPolicy));
            this.riskExpertFactoryCreationPolicy = Throw.IfNullElseReturn(riskExpertFactoryCreationPolicy, nameof(riskExpertFactoryCreationPolicy));
            this.snapshotWriterCreationPolicy = Throw.IfNullElseReturn(snapshotWriterCreationPolicy, nameof(snapshotWriterCreationPolicy));
            this.reportSharingLinksOnly = reportSharingLinksOnly;
            this.reportNoOwnerOnly = reportNoOwnerOnly;

            Logger = staticLogger;
        }

        public void Index()
		{
            Logger.Info("Indexing has been started");

            // The nested using blocks dispose the reader first and the writer last, after both
            // passes have finished.
            using (var snapshotWriter = this.snapshotWriterCreationPolicy.Create())
            using (var snapshotReader = this.snapshotReaderCreationPolicy.Create())
            {
                // One index writer serves both passes, so all results for a run go through the
                // same snapshot writer.
                var indexWriter = new SnapshotIndexWriter(snapshotWriter);
                // The factory is bound to this reader, so experts it returns must not be used
                // after the reader is disposed.
                var riskExpertFactory = this.riskExpertFactoryCreationPolicy.Create(snapshotReader);

                var allSiteCollections = snapshotReader.GetCommonSnapshotReader().GetSiteCollections();

                // ReadOnly site collections stay in the list and are marked read-only later.
                // ToList fixes the list so both passes walk the same site collections in the same
                // order and can report a count.
                var actualSiteCollections = allSiteCollections
                    .Where(c => c.LockStatus != LockStatus.NoAccess)
                    .ToList();

                //Gets indexing result for sharing links per site collection
                SharingLinksIndexingPerSiteCollection(snapshotReader, indexWriter, riskExpertFactory, actualSiteCollections, out var sharingLinkIndexingResults);
                //Indexes only objects with links. 
                RootObjectsIndexingPerSiteCollection(snapshotReader, indexWriter, riskExpertFactory, actualSiteCollections, sharingLinkIndexingResults);
            }

            // Start is logged at Info but finish only at Debug.
            Logger.Debug("Indexing has been finished");
        }

        /// <summary>
        /// Fills a map keyed by site collection id. Only site collections that produced indexed
        /// root objects or risk root ids get an entry, and the second pass skips every other one.
        /// </summary>
        private void SharingLinksIndexingPerSiteCollection(ISnapshotReader snapshotReader, IIndexWriter indexWriter, IRiskExpertFactory riskExpertFactory,
            IReadOnlyCollection<SiteCollection> siteCollections,
            out Dictionary<int, SiteCollectionIndexingResult> siteCollectionIndexingResults)
        {
            siteCollectionIndexingResults = new Dictionary<int, SiteCollectionIndexingResult>();
            // The initial false is always overwritten from the tenant setting before it is used.
            var tenantMembersIncluded = false;
            Dictionary<int, Permissions> levelsMap;
            IRiskExpert riskExpert;

            int counter = 1;
            int siteCollectionsCount = siteCollections.Count;

            var commonReader = snapshotReader.GetCommonSnapshotReader();
            tenantMembersIncluded = commonReader.GetTenant().AllowGuestsToAccessO365GroupContent;
            // The levels map and the tenant flag are read once and shared by every site
            // collection.
            levelsMap = GetLevelsMap(commonReader);

            riskExpert = riskExpertFactory.GetCommonExpertsCompositor();

            // The risk graph is built once from the common reader and common expert and reused for
            // every site collection. It is disposed when this pass ends, so the second pass does
            // not use it.
            using (var riskGraph = CreateRiskGraph(commonReader, riskExpert))
            {
                foreach (var siteCollection in siteCollections)
                {
                    // The counter is 1-based, so the third of ten site collections logs as "SC
                    // 3/10".
                    Logger.Info($"SC {counter}/{siteCollectionsCount} [{siteCollection.Url}] Sharing links evaluation started");

                    var siteCollectionReader = snapshotReader.GetSiteCollectionSnapshotReader(siteCollection.Id);
                    var siteCollectionRiskExpert = riskExpertFactory.GetSiteCollectionExpertsCompositor(siteCollection.Id);

                    //Creates objects that index sharing links
                    //that typically can not have real permissions.
                    var sharingLinkIndexingResult = IndexSharingLinks(riskGraph, siteCollectionReader);

                    // Needs the fake email memberships that IndexSharingLinks produced, so it must
                    // run after that call.
                    var emailIndexingResult = GetObjectPrincipalPermissionsWithoutSharingLinks(siteCollectionReader, sharingLinkIndexingResult.FakeEmailPrincipalMemberships);

                    //Indexes objects with effective risks only
                    var rootObjectsIndexingResult = RootObjectsIndexingResult(
                        siteCollectionReader, siteCollectionRiskExpert, riskGraph, levelsMap, emailIndexingResult,
                        sharingLinkIndexingResult.AnonymousLinksPrincipalPermissions, tenantMembersIncluded,
                        siteCollection.LockStatus == LockStatus.ReadOnly, reportSharingLinksOnly,
                        out var riskRootObjectsIds);

                    //Adds indexed objects that have effective risks to final result if only it has connected sharing links.
                    var indexedRootObjects = rootObjectsIndexingResult as ObjectPrincipalEffectivePermission[] ?? rootObjectsIndexingResult.ToArray();

                    // A site collection is kept if either set is non-empty. For example, no
                    // indexed objects but risk root ids {5} still leads to an empty write and an
                    // entry in the map.
                    if (indexedRootObjects.Any() || riskRootObjectsIds.Any())
                    {
                        indexWriter.Write(siteCollection.Id, indexedRootObjects);
                        // Dictionary.Add throws if the same site collection id appears twice in
                        // the list.
                        siteCollectionIndexingResults.Add(siteCollection.Id,
                            new SiteCollectionIndexingResult(riskRootObjectsIds, indexedRootObjects.Select(ipep => ipep.ObjectId).ToHashSet()));
                    }

                    Logger.Info($"SC {counter}/{siteCollectionsCount} [{siteCollection.Url}] Sharing links evaluation finished");
                    counter++;
                }
            }
        }

        /// <summary>
        /// Second pass. It only handles site collections that the first pass recorded, and it uses
        /// the ids stored there.
        /// </summary>
        private void RootObjectsIndexingPerSiteCollection(ISnapshotReader snapshotReader,
            IIndexWriter indexWriter, IRiskExpertFactory riskExpertFactory,
            IReadOnlyCollection<SiteCollection> siteCollections,
            Dictionary<int, SiteCollectionIndexingResult> siteCollectionIndexingResults)
        {
            int counter = 1;
            int siteCollectionsCount = siteCollections.Count;

            foreach (var siteCollection in siteCollections)
            {
                Logger.Info($"SC {counter}/{siteCollectionsCount} [{siteCollection.Url}] Evaluation started");

                // A skipped site collection still logs and advances the counter, so the numbering
                // matches the first pass.
                if (siteCollectionIndexingResults.ContainsKey(siteCollection.Id))
                {
                    var indexingResult = siteCollectionIndexingResults[siteCollection.Id];

                    var siteCollectionSnapshotReader = snapshotReader.GetSiteCollectionSnapshotReader(siteCollection.Id);
                    var riskExpert = riskExpertFactory.GetSiteCollectionExpertsCompositor(siteCollection.Id);

                    var indexedRootObjectIds = indexingResult.IndexedRootObjectsIds;

                    // All objects of the site collection go to the cluster builder. The recorded
                    // root object ids and admin ids limit what the decorator keeps.
                    var spoObjects = siteCollectionSnapshotReader.GetSpoObjects();

                    // Besides returning clusters, the decorator gets a callback into the index
                    // writer, so permission rows can be written while the clusters are being
                    // built, before the clusters themselves are written.
                    var objectClusterGroups = GetObjectClustersPer(siteCollection.Id, spoObjects, indexedRootObjectIds, indexingResult.EffectiveAdminIds, riskExpert, indexWriter,
                        siteCollection.LockStatus, reportNoOwnerOnly);

                    indexWriter.Write(siteCollection.Id, objectClusterGroups);
                }

                Logger.Info($"SC {counter}/{siteCollectionsCount} [{siteCollection.Url}] Evaluation finished");
                counter++;
            }
        }

        /// <summary>
        /// The returned graph is owned by the caller, which disposes it through its using block.
        /// </summary>
        private static IRiskGraph CreateRiskGraph(ICommonReader commonReader, IRiskExpert commonRiskExpert)
        {
            var riskGraphCachingPolicy = new LinkedGraphFactory(commonReader, commonRiskExpert);

            var riskGraphCache = riskGraphCachingPolicy.Create();

            return riskGraphCache;
        }

        /// <summary>
        /// Maps integer keys to Permissions values as computed by LevelIndexer from the tenant's
        /// levels.
        /// </summary>
        private static Dictionary<int, Permissions> GetLevelsMap(ICommonReader commonReader)
        {
            var levelsIndexer = new LevelIndexer(commonReader.GetLevels());

            var levelsMap = levelsIndexer.GetIndexedLevelsMap();

            return levelsMap;
        }

        /// <summary>
        /// Combines the site collection's group memberships and group permissions with the
        /// sharing-link memberships produced by IndexSharingLinks.
        /// </summary>
        private static IEnumerable<ObjectPrincipalPermission> GetObjectPrincipalPermissionsWithoutSharingLinks(ISiteCollectionReader siteCollectionReader, IEnumerable<SpoGroupMembership> indexedSharingLinkPrincipalMemberships)
        {
            var spoGroupMemberships = siteCollectionReader.GetSpoGroupMemberships();
            var spoGroupPermissions = siteCollectionReader.GetSpoGroupPermissions();

            var spoGroupIndexer = new SpoGroupIndexer(spoGroupMemberships,
                spoGroupPermissions,
                indexedSharingLinkPrincipalMemberships);

            var indexedGroupPermissions = spoGroupIndexer.GetIndexedGroups();

            return indexedGroupPermissions;
        }

        private static SharingLinksIndexingResult IndexSharingLinks(IRiskGraph riskGraph, ISiteCollectionReader siteCollectionReader)
        {
            // The site collection's group permissions serve as the sharing link permissions here,
            // so they are read a second time for each site collection.
            var sharingLinkPermissions = siteCollectionReader.GetSpoGroupPermissions();

            var sharingLinkIndexer = new SharingLinkIndexer(riskGraph,
                siteCollectionReader.GetSharingLinks(),
                siteCollectionReader.GetSharingLinkMemberships(),
                sharingLinkPermissions);

            return sharingLinkIndexer.IndexSharingLinks();
        }

        private static IEnumerable<ObjectPrincipalEffectivePermission> RootObjectsIndexingResult(ISiteCollectionReader siteCollectionReader, IRiskExpert riskExpert,
            IRiskGraph riskGraph, Dictionary<int, Permissions> levelsMap, IEnumerable<ObjectPrincipalPermission> indexedGroupPermissions, IEnumerable<ObjectPrincipalPermission> anonymousLinkPermissions,
            bool tenantMembersIncluded, bool readOnlyMode, bool reportSharingLinksOnly, out HashSet<int> riskRootObjectsIds)
        {
            // The administrators are materialized once so the root object indexer gets a fixed
            // list.
            var adminIdsList = siteCollectionReader.GetAdministrators().ToList();

            //Creates object that indexes root objects from site collection, e.g lists and libraries.
            var rootObjectIndexer = new RootObjectIndexer(siteCollectionReader,
                riskExpert,
                riskGraph,
                levelsMap,
                adminIdsList,
                indexedGroupPermissions,
                anonymousLinkPermissions,
                tenantMembersIncluded,
                readOnlyMode,
                reportSharingLinksOnly);

            // The indexer fills riskRootObjectsIds, which the caller then uses to decide whether
            // the site collection is recorded.
            var rootObjectsIndexingResult = rootObjectIndexer.GetIndexedRootObjects(out riskRootObjectsIds);

            return rootObjectsIndexingResult;
        }

        private static IEnumerable<ObjectCluster> GetObjectClustersPer(int siteCollectionId, IEnumerable<SpoObject> objects, HashSet<int> indexedRootObjectIds, HashSet<int> effectiveAdminIds, IRiskExpert riskExpert,
            IIndexWriter indexWriter, LockStatus lockStatus, bool reportNoOwnerOnly)
        {
            var objectClusterGroups = new ObjectClusterBuilderFilterDecorator(
                    new ObjectClusterBuilder(objects),
                    riskExpert,
                    indexedRootObjectIds,
                    effectiveAdminIds,
                    lockStatus,
                    new ConsumerAction<IEnumerable<ObjectPrincipalEffectivePermission>>(objectPrincipalPermission =>
                        indexWriter.Write(siteCollectionId, objectPrincipalPermission)),
                    reportNoOwnerOnly)
                .Get();

            return objectClusterGroups;
        }
	}
}
