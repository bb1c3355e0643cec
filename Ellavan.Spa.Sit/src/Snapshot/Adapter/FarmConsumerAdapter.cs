/*
 * Adapts the farm-level collection consumer to the snapshot writer. For each web application, it
 * writes the application through a compositor to obtain its database id, then builds a
 * per-application consumer. Every consumer it builds shares one rule id generator, one LevelIdKey
 * id generator, one site-collection counter and lazily cached common-writer consumers. Dispose
 * writes farm-wide CommonMetrics from the accumulated count and then releases the consumers, so it
 * belongs after all web applications are processed. Once disposed, GetWebApplicationConsumer
 * throws.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Adapter.Converter;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.Spa.Common.Provider;
// (Ellavan.Spa.Sit.Core.BasicLogic: nothing of it is used here; a namespace Ellavan.Spa.Sit.Core would capture the relative Core.* names.)
using Ellavan.Spa.Sit.Collect.Consumer;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.MetricCalculator.AnonymousSharedSites;
using Ellavan.Spa.Sit.MetricCalculator.SiteCollectionsCount;
using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.Spa.Sit.Snapshot.Writer;
using Constants = Ellavan.Spa.Sit.Snapshot.Adapter.MenuConstants.Constants;

namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
    internal class FarmConsumerAdapter : IFarmConsumer
    {
        #region Constructors

        public FarmConsumerAdapter(ISnapshotWriter snapshotWriter, Farm farm)
            : this()
        {
            this.snapshotWriter = Throw.IfNullElseReturn(snapshotWriter, Constants.SnapshotWriterName);
            this.farm = Throw.IfNullElseReturn(farm, Constants.FarmName);
            // The compositor uses the same snapshot writer and does the per-web-application write
            // inside GetWebApplicationConsumer.
            this.webApplicationConsumerProvider = new WebApplicationConsumerCompositor(snapshotWriter);
        }

        /// <summary>
        /// Builds the farm-wide shared state; the public constructor runs this first through this()
        /// before storing its arguments.
        /// </summary>
        private FarmConsumerAdapter()
        {
            this.siteCollectionGenerator = new MapContextIdGenerator<LevelIdKey>();
            // A single interlocked generator seeded with 0, handed to every web application
            // consumer this adapter creates, so user policy rule ids come from one sequence across
            // the farm.
            this.userPolicyRuleIdProvider = new IdGeneratorInterlocked(0);
            this.siteCollectionsCountCalculator = new SiteCollectionsCountCalculator();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The web application is written first to obtain dbId, then a consumer bound to that id is
        /// returned. The same fresh anonymous provider instance goes to both steps, so what
        /// collection gathers into it is what the consumer later reads.
        /// </summary>
        public IWebApplicationConsumer GetWebApplicationConsumer(STWebApplication webApplication,
            IDictionary<string, int> siteIds)
        {
            ValidateNotDisposed();

            int dbId;
            WebApplicationAnonymousProvider anonymousProvider = this.CreateAnonymousProvider();
            webApplicationConsumerProvider.CollectWebApplication(webApplication, siteIds, anonymousProvider, out dbId);
            return this.CreateWebApplicationConsumer(dbId, anonymousProvider);
        }

        #endregion

        #region Private methods

        private WebApplicationAnonymousProvider CreateAnonymousProvider()
        {
            return new WebApplicationAnonymousProvider();
        }

        private IContextCreationPolicy<IDisposableConsumer<int>, int>
            CreateAnonymousSharedSitesConsumerContextProvider(
                IContextCreationPolicy<ISiteCollectionWriter, int> siteCollectionWriterProvider)
        {
            return new ContextCreationPolicyAdapter<IDisposableConsumer<int>, int>(
                x => siteCollectionWriterProvider.Create(x).GetAnonymousSharedSitesConsumer());
        }

        /// <summary>
        /// The Create* calls return cached consumers, so every web application consumer writes into
        /// the same Level and SiteCollection consumers and feeds the same count calculator.
        /// </summary>
        private IWebApplicationConsumer CreateWebApplicationConsumer(int dbId,
            IProvider<IList<Anonymous>> anonymousSharedSitesProvider)
        {
            return new WebApplicationConsumerAdapter(dbId, this.farm, this.userPolicyRuleIdProvider,
                this.siteCollectionGenerator, this.CreateLevelGeneratorConsumer(),
                this.siteCollectionsCountCalculator, anonymousSharedSitesProvider,
                this.CreateSiteCollectionConsumer(),
                this.CreateSiteCollectionWriterProvider());
        }

        /// <summary>
        /// Lost from the file; written from PutCommonMetrics and DisposeUnmanagedResources: the
        /// farm-wide metrics are put once every web application is done, then the consumers go.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return here, so common metrics are written at most once.
            if (isDisposed)
            {
                return;
            }

            // Metrics go first because PutCommonMetrics obtains and writes through
            // commonMetricsConsumer, which DisposeUnmanagedResources disposes next.
            PutCommonMetrics();
            DisposeUnmanagedResources();
            isDisposed = true;
        }

        private void PutCommonMetrics()
        {
            IDisposableConsumer<CommonMetrics> commonMetricsConsumer = this.CreateCommonMetricsConsumer();
            // The count comes from the calculator shared with every web application consumer, so
            // it covers all of them created before Dispose.
            commonMetricsConsumer.Put(new CommonMetrics(this.siteCollectionsCountCalculator.Calculate()));
        }

        /// <summary>
        /// The null-conditional calls skip lazily created consumers that were never requested; the
        /// compositor is disposed unconditionally and last.
        /// </summary>
        private void DisposeUnmanagedResources()
        {
            ((IDisposable)this.levelGeneratorConsumer)?.Dispose();
            ((IDisposable)this.commonMetricsConsumer)?.Dispose();
            ((IDisposable)this.siteCollectionConsumer)?.Dispose();
            this.webApplicationConsumerProvider.Dispose();
        }

        private IDisposableConsumer<Level> CreateLevelGeneratorConsumer()
        {
            // Created on first request and cached in the field, so later calls and Dispose see the
            // same instance.
            return this.levelGeneratorConsumer ?? (this.levelGeneratorConsumer = this.snapshotWriter
                .GetCommonSnapshotWriter().GetLevelConsumer());
        }

        private IDisposableConsumer<CommonMetrics> CreateCommonMetricsConsumer()
        {
            // Same lazy caching as the level consumer; in the code shown, it is requested only
            // from PutCommonMetrics during Dispose.
            return this.commonMetricsConsumer ?? (this.commonMetricsConsumer = this.snapshotWriter
                .GetCommonSnapshotWriter().GetCommonMetricsConsumer());
        }

        private IDisposableConsumer<SiteCollection> CreateSiteCollectionConsumer()
        {
            return this.siteCollectionConsumer ?? (this.siteCollectionConsumer = this.snapshotWriter
                .GetCommonSnapshotWriter().GetSiteCollectionConsumer());
        }

        private IContextCreationPolicy<ISiteCollectionWriter, int> CreateSiteCollectionWriterProvider()
        {
            // A new adapter is made per call over the writer's method group; each Create(id) asks
            // the snapshot writer for a site-collection writer, and nothing is cached here.
            return new ContextCreationPolicyAdapter<ISiteCollectionWriter, int>(this.snapshotWriter
                .GetSiteCollectionSnapshotWriter);
        }

        private void ValidateNotDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
        #endregion

        #region Private fields

        private readonly ISnapshotWriter snapshotWriter;
        private readonly Farm farm;

        private readonly WebApplicationConsumerCompositor webApplicationConsumerProvider;

        private readonly IIdGenerator userPolicyRuleIdProvider;
        private readonly IContextIdGenerator<LevelIdKey> siteCollectionGenerator;
        private readonly ISiteCollectionsCountCalculator siteCollectionsCountCalculator;

        private IDisposableConsumer<Level> levelGeneratorConsumer;
        private IDisposableConsumer<CommonMetrics> commonMetricsConsumer;
        private IDisposableConsumer<SiteCollection> siteCollectionConsumer;

        /// <summary>
        /// Set at the end of Dispose and checked by both Dispose and ValidateNotDisposed.
        /// </summary>
        private bool isDisposed;

        #endregion
    }
}
