/*
 * Builds shared permission state from a snapshot's common data and hands out per-site-collection
 * processors that reuse it. GetSiteCollections and GetSiteCollectionSnapshotProcessor call
 * ThrowIfNotProcessed before reading state that ProcessCore fills. ProcessCore resolves transit
 * principal ids, picks the principals to track, computes their effective membership into a
 * MembershipBag, derives policies for them, and builds one ScPermissionCalculator per web
 * application. Each site collection then gets an everyone-shared-objects processor, which uses its
 * web application's calculator, combined with a list-item and document counting processor, with
 * both fed by consumers created for that site collection.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.MetricCalculator;
using Ellavan.Spa.Sit.Snapshot.DataHandler;
using Ellavan.Spa.Sit.Snapshot.DataHandler.AccessPolicy;
using Ellavan.Spa.Sit.Snapshot.DataHandler.Common;
using Ellavan.Spa.Sit.Snapshot.DataHandler.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Entity;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Reader;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    class EveryoneSharedCommonSnapshotProcessor : CommonSnapshotProcessor
    {
        private ICommonSnapshotReader snapshotReader;
        /// <summary>
        /// Keyed by web application id; filled once per web application in ProcessCore and read
        /// when a site collection processor is created.
        /// </summary>
        private IDictionary<int, ScPermissionCalculator> permissionCalculators;
        /// <summary>
        /// Receives membership edges in ProcessCore and is then passed by reference to every site
        /// collection processor.
        /// </summary>
        private MembershipBag membershipBag;
        private ILog log = LogManager.GetCurrentClassLogger();
        private readonly EveryoneSharedSnapshotProcessorSettings settings;
        private IContextCreationPolicy<PostSiteCollectionMetricCalculators, int> contextCreationPolicy;
        private TransitResolver transitResolver;
        private ICollection<int> desiredPrincipals;

        public EveryoneSharedCommonSnapshotProcessor(EveryoneSharedSnapshotProcessorSettings settings, IContextCreationPolicy<PostSiteCollectionMetricCalculators, int> contextCreationPolicy)
        {
            this.settings = settings;
            this.contextCreationPolicy = contextCreationPolicy;
            membershipBag = new MembershipBag();
            permissionCalculators = new Dictionary<int, ScPermissionCalculator>();
        }

        public override ISiteCollectionSnapshotProcessor GetSiteCollectionSnapshotProcessor(SiteCollection sitecollection)
        {
            ThrowIfNotProcessed();

            // The policy creates a separate set of consumers for each site collection id, and
            // those consumers receive the processors' output.
            var factory = contextCreationPolicy.Create(sitecollection.Id);
            return CreateSiteCollectionProcessor(sitecollection, settings,
                factory.EveryoneSharedObjectsCalculator,
                factory.ListItemsCountConsumer,
                factory.DocumentsCountConsumer);
        }

        private ISiteCollectionSnapshotProcessor CreateSiteCollectionProcessor(SiteCollection siteCollection, EveryoneSharedSnapshotProcessorSettings processorSettings, IConsumer<int> everyoneSharedObjectsConsumer, IConsumer<SPObject> listItemsConsumer, IConsumer<SPObject> documentsConsumer)
        {
            log.Debug($"ScPermissionCalculator for sc {siteCollection.Id} {siteCollection.WebAppId}");

            // The indexer throws KeyNotFoundException if the site collection's WebAppId matched no
            // web application in the snapshot.
            var everyoneSharedProcessor = new EveryoneSharedObjectsScSnapshotProcessor(everyoneSharedObjectsConsumer, membershipBag, permissionCalculators[siteCollection.WebAppId], desiredPrincipals, transitResolver, processorSettings.IsDesiredObjectFunc);
            var countProcessor = new ListItemsAndDocumentsScSnapshotProcessor(listItemsConsumer, documentsConsumer);

            // Both processors are wrapped in one ISiteCollectionSnapshotProcessor, which is what
            // the caller gets back.
            return new ScSnapshotProcessorCompositor(new ISiteCollectionSnapshotProcessor[] { everyoneSharedProcessor, countProcessor });
        }


        public override IEnumerable<SiteCollection> GetSiteCollections()
        {
            ThrowIfNotProcessed();
            return snapshotReader.GetSiteCollectionProvider();
        }

        protected override void ProcessCore(ICommonSnapshotReader reader)
        {
            // Kept so that GetSiteCollections can read site collections from it later.
            snapshotReader = reader;
            // Created first because membership edges and policy lookups both map principal ids
            // through it.
            transitResolver = new TransitResolver(reader.GetTransitPrincipalProvider());
            var psdp = new PoliciesPermissionCalculator(reader.GetPrincipalPolicyProvider(), reader.GetPolicyProvider(), reader.GetPrincipalPolicyPermissionProvider());
            var dp = new DesiredPrincipalsStorage(reader.GetPrincipalProvider(), settings);

            var levels = CreateLevelsDictionary(reader.GetLevelProvider());
            // Order matters: the desired principals and the extra membership must exist before
            // ComputeMembership, and its result feeds the policy lookup for those principals and
            // their parents.
            desiredPrincipals = dp.Principals;
            var memberOfMemberOf = ComputeMembership(reader.GetPrincipalMembershipProvider(), dp.Membership, desiredPrincipals, membershipBag, transitResolver);
            LogMembership(memberOfMemberOf);
            var principalPolicies = psdp.GetPoliciesForPrincipals(membershipBag.GetPrincipalsAndParents(memberOfMemberOf), transitResolver);
            LogPrincipalPolicies(principalPolicies);
            foreach (var WebApplication in reader.GetWebApplicationProvider())
            {
                // For each web application, effective policies are computed from the principal
                // policies, the membership map and the application's user permissions. A repeated
                // web application id would make Dictionary.Add throw ArgumentException.
                var policies_per_cluster = psdp.GetPrincipalEffectivePolicies(WebApplication.Id, principalPolicies, memberOfMemberOf, transitResolver, WebApplication.UserPermissions);
                var nc = new ScPermissionCalculator(WebApplication.Id, policies_per_cluster, levels, WebApplication.UserPermissions, settings.IsAccessAllowedFunc);
                permissionCalculators.Add(WebApplication.Id, nc);
            }
        }

        private IDictionary<int, Level> CreateLevelsDictionary(IEnumerable<Level> levels)
        {
            // ToDictionary throws ArgumentException if two levels share an id.
            return levels.ToDictionary(level => level.Id, level => level);
        }

        private void LogPrincipalPolicies(IList<PrincipalPolicy> principalPolicies)
        {
            log.Debug($"PrincipalPolicies: {string.Join(";", principalPolicies.Select(p => p.Id.ToString()).ToArray())}");
        }

        private void LogMembership(IDictionary<int, ICollection<int>> membership)
        {
            System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.ICollection<int>> entry;
            StringBuilder text = new StringBuilder("Membership:");

            foreach (var pair in membership)
            {
                entry = pair;
                // Each entry adds the key followed by its values joined by semicolons. AppendLine
                // adds the newline after each entry, so the first entry continues the header,
                // giving for example "Membership:7 3;9".
                text.AppendLine($"{pair.Key} {string.Join(";", entry.Value.Select(p => p.ToString()).ToArray())}");
            }

            log.Debug(text);
        }

        /// <summary>
        /// Feeds every snapshot edge, plus the extra edges from DesiredPrincipalsStorage, into the
        /// bag after mapping both ends through the transit resolver. It then asks the bag for the
        /// effective membership of the desired principals.
        /// </summary>
        private IDictionary<int, ICollection<int>> ComputeMembership(IEnumerable<PrincipalMembership> sharePoint, IEnumerable<PrincipalMembership> others, ICollection<int> desiredPrincipals, MembershipBag membershipBag, TransitResolver transit)
        {
            var desiredMemberGroups = new Dictionary<int, ICollection<int>>();
            foreach (var principalMembership in sharePoint.Concat(others))
            {
                // ci comes from ChildId and ch from ParentId, and AddMemberOf receives them in
                // that order.
                var ci = transit.GetPrincipalId(principalMembership.ChildId);
                var ch = transit.GetPrincipalId(principalMembership.ParentId);

                membershipBag.AddMemberOf(ci, ch);
            }

            return membershipBag.ComputeEffectiveAdMemberOf(desiredPrincipals);
        }
    }
}
