/*
 * Records the webs of one site collection as they are reached. For each web, it hands the web's
 * principals to a shared root principals consumer under the site collection id, writes the web's
 * permission levels, and returns a composite consumer that sends the web's content objects and
 * sharing links to consumers built per web by factories. One site collection writer is shared by
 * the factory-built consumers and by the fake-context consumers. Because
 * DisposeSiteCollectionWriter disposes that writer, it belongs after any writing done through it,
 * including the metrics update and the fake-context pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.O365.Spa.Sit.Collect.Consumer;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.MetricCalculator;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;
using SharingLink = Ellavan.O365.Spa.Sit.Collect.ObjectModel.SharingLink;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter
{
    partial class WebConsumerAdapter : IWebConsumer, IDisposable
    {
        /// <summary>
        /// Every reference dependency is passed through Throw.IfNullElseReturn, and the value it
        /// returns is stored. The value-type siteCollectionId is stored as given.
        /// </summary>
        public WebConsumerAdapter(int siteCollectionId, ISiteCollectionWriter siteCollectionWriter,
                                  IMetricCalculator<SiteCollectionMetrics> siteCollectionMetricsCalculator,
                                  IConsumer<SpoWebPermissionLevel> spoWebPermissionLevelConsumer,
                                  Func<Web, ISiteCollectionWriter, IConsumer<SiteContentObject>> siteCollectionSiteContentObjectsConsumerFactory,
                                  Func<Web, ISiteCollectionWriter, IConsumer<SharingLink>> siteCollectionSharingLinkConsumerFactory,
                                  ISiteCollectionPrincipalsConsumer rootPrincipalsConsumer,
                                  IProvider<IEnumerable<FakeContextRaw<string>>> rootPrincipalsNameIdProvider,
                                  IProvider<IEnumerable<FakeContextRaw<long>>> rootPrincipalsIdProvider)
        {
            m_siteCollectionId = siteCollectionId;
            m_siteCollectionWriter = Throw.IfNullElseReturn(siteCollectionWriter, nameof(siteCollectionWriter));
            m_spoWebPermissionLevelConsumer = Throw.IfNullElseReturn(spoWebPermissionLevelConsumer, nameof(spoWebPermissionLevelConsumer));
            m_siteCollectionMetricsCalculator = Throw.IfNullElseReturn(siteCollectionMetricsCalculator, nameof(siteCollectionMetricsCalculator));
            m_siteCollectionSiteContentObjectsConsumerFactory = Throw.IfNullElseReturn(siteCollectionSiteContentObjectsConsumerFactory, nameof(siteCollectionSiteContentObjectsConsumerFactory));
            m_siteCollectionSharingLinkConsumerFactory = Throw.IfNullElseReturn(siteCollectionSharingLinkConsumerFactory, nameof(siteCollectionSharingLinkConsumerFactory));
            m_rootPrincipalsConsumer = Throw.IfNullElseReturn(rootPrincipalsConsumer, nameof(rootPrincipalsConsumer));
            m_rootPrincipalsNameIdProvider = Throw.IfNullElseReturn(rootPrincipalsNameIdProvider, nameof(rootPrincipalsNameIdProvider));
            m_rootPrincipalsIdProvider = Throw.IfNullElseReturn(rootPrincipalsIdProvider, nameof(rootPrincipalsIdProvider));
        }

        /// <summary>
        /// The steps run in a fixed order: the web's principals go to the root principals consumer,
        /// then its permission levels are written, and only then is the consumer for the web's
        /// content built. The site content consumer receives the web itself while it is being
        /// built, so the web is recorded before anything the caller later puts through the returned
        /// consumer.
        /// </summary>
        public ISiteObjectConsumer GetSiteObjectConsumer(Web web)
        {
            m_rootPrincipalsConsumer.Put(m_siteCollectionId, web.Principals);
            WriteSpoWebPermissionLevels(web);
            return GetCompositeSiteObjectConsumer(web);
        }

        private void UpdateSiteCollectionMetrics()
        {
            // Calculate takes no input here, so the result depends only on the calculator's own
            // state when this runs, and it goes straight to the shared writer.
            var metrics = m_siteCollectionMetricsCalculator.Calculate();
            m_siteCollectionWriter.SetMetrics(metrics);
        }

        private void DisposeSiteCollectionWriter()
        {
            // This writer was passed to every factory-built consumer and to both fake-context
            // consumers, so nothing may write through it after this call.
            m_siteCollectionWriter.Dispose();
        }

        private void ConsumeFakeContextRaw()
        {
            // Both providers are read before anything is written. The name-keyed entries then go
            // through FakeObjectsConsumer and the numeric-id entries through
            // FakeSharePointGroupsConsumer, in that order, each writing through the shared writer.
            var principalsIds = m_rootPrincipalsIdProvider.Get();
            var principalsNamesIds = m_rootPrincipalsNameIdProvider.Get();

            var fakeSharePointGroupsConsumer = new FakeSharePointGroupsConsumer(m_siteCollectionWriter);
            var principalsConsumer = new FakeObjectsConsumer(m_siteCollectionWriter);
            principalsConsumer.Put(principalsNamesIds);
            fakeSharePointGroupsConsumer.Put(principalsIds);
        }

        private void WriteSpoWebPermissionLevels(Web web)
        {
            // Each level of the web becomes one SpoWebPermissionLevel paired with that web. Select
            // is lazy, so the wrapping happens only as the consumer enumerates the sequence.
            m_spoWebPermissionLevelConsumer.Put(
                web.Levels.Select(level => new SpoWebPermissionLevel(web, level)));
        }

        private ISiteObjectConsumer GetCompositeSiteObjectConsumer(Web web)
        {
            IConsumer<SharingLink> sharingLinkSiteObjectConsumer;

            var siteContentObjectConsumer = m_siteCollectionSiteContentObjectsConsumerFactory(web, m_siteCollectionWriter);
            // The web itself is accepted as a SiteContentObject and is put first, ahead of its
            // content.
            siteContentObjectConsumer.Put(web);

            // No links are put here; this consumer receives sharing links only later, through the
            // composite.
            sharingLinkSiteObjectConsumer = m_siteCollectionSharingLinkConsumerFactory(web, m_siteCollectionWriter);

            return new CompositeSiteObjectConsumer(siteContentObjectConsumer, sharingLinkSiteObjectConsumer);
        }

        private readonly int m_siteCollectionId;
        private readonly ISiteCollectionWriter m_siteCollectionWriter;
        private readonly IMetricCalculator<SiteCollectionMetrics> m_siteCollectionMetricsCalculator;
        private readonly IConsumer<SpoWebPermissionLevel> m_spoWebPermissionLevelConsumer;
        private readonly Func<Web, ISiteCollectionWriter, IConsumer<SiteContentObject>> m_siteCollectionSiteContentObjectsConsumerFactory;
        private readonly Func<Web, ISiteCollectionWriter, IConsumer<SharingLink>> m_siteCollectionSharingLinkConsumerFactory;
        /// <summary>
        /// This consumer is shared across every web of the collection, and each Put is tagged with
        /// m_siteCollectionId.
        /// </summary>
        private readonly ISiteCollectionPrincipalsConsumer m_rootPrincipalsConsumer;
        private readonly IProvider<IEnumerable<FakeContextRaw<string>>> m_rootPrincipalsNameIdProvider;
        private readonly IProvider<IEnumerable<FakeContextRaw<long>>> m_rootPrincipalsIdProvider;

        private bool m_disposed = false;

        /// <summary>
        /// Routes each Put overload to the inner consumer for that type: content objects go to one
        /// consumer and sharing links to the other, with no buffering or filtering.
        /// </summary>
        private sealed class CompositeSiteObjectConsumer : ISiteObjectConsumer,
                                                           IDisposableConsumer<SiteContentObject>,
                                                           IDisposableConsumer<SharingLink>
        {
            public CompositeSiteObjectConsumer(IConsumer<SiteContentObject> siteContentObjectConsumer,
                                               IConsumer<SharingLink> sharingLinkConsumer)
            {
                m_siteContentObjectConsumer = siteContentObjectConsumer;
                m_sharingLinkConsumer = sharingLinkConsumer;
            }

            public void Put(SiteContentObject siteContentObject)
            {
                m_siteContentObjectConsumer.Put(siteContentObject);
            }

            public void Put(IEnumerable<SiteContentObject> siteContentObjects)
            {
                m_siteContentObjectConsumer.Put(siteContentObjects);
            }

            public void Put(SharingLink sharingLink)
            {
                m_sharingLinkConsumer.Put(sharingLink);
            }

            public void Put(IEnumerable<SharingLink> sharingLinks)
            {
                m_sharingLinkConsumer.Put(sharingLinks);
            }

            /// <summary>
            /// Disposing the composite does nothing, so the inner consumers are not disposed
            /// through it.
            /// </summary>
            public void Dispose()
            {
            }

            private readonly IConsumer<SiteContentObject> m_siteContentObjectConsumer;
            private readonly IConsumer<SharingLink> m_sharingLinkConsumer;
        }
    }
}
