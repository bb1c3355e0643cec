using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.SitLib.Utils;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.DcLib.Ixdevo;
using Ellavan.O365.Spa.DcLib.Storage;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The SharePoint Online classification receiver (Ellavan.O365.Spa.DcLib): it reads the
    /// classification service's sources, groups them by site address and keeps the document store.
    /// </summary>
    public class P124SpaDcLibTests
    {
        /// <summary>A classification service that lists the given sources and no documents.</summary>
        internal sealed class SourceList : IIxdevoService3<Document, ContainerStat>
        {
            private readonly Source[] sources;
            public SourceList(params Source[] sources) { this.sources = sources; }
            public string ImplId => "loopback";
            public ICollection<Taxonomy> ReadTaxonomies(ICancellationToken ict) => new Taxonomy[0];
            public ICollection<Source> ReadSources(ICancellationToken ict) => sources;
            public ICollection<Source> ReadSources(int typeId, ICancellationToken ict) => sources;
            public ICollection<SourceStat> ReadSourceStats(ICancellationToken ict) => new SourceStat[0];
            public ICollection<ClassifiedDocument<Document>> ReadDocuments(DocumentFilter filter, ref string token, ICancellationToken ict) => new ClassifiedDocument<Document>[0];
            public ICollection<ChildPage> ReadChildPages(int parentPageId, ref string token, ICancellationToken ict) => new ChildPage[0];
            public ContainerStat ReadContainerStats(int pageId, ICancellationToken ict) => throw new NotSupportedException();
        }

        private sealed class AllBut : ISpSourceSelector
        {
            private readonly string refused;
            public AllBut(string refused) { this.refused = refused; }
            public bool Check(string siteCollectionUrl) => siteCollectionUrl != refused;
        }

        private sealed class Probe : DcReceiver
        {
            public Probe(IIxdevoService3<Document, ContainerStat> ndcs, DcReceiverConfiguration config)
                : base(ndcs, config, Log()) { }

            public IDictionary<SourceSet, HashSet<int>> Group(IEnumerable<Source> sources) => ConvertToSourceSets(sources);
        }

        internal static ILog Log() => AdapterFactory.Create(new global::Common.Logging.Simple.NoOpLogger());

        internal static DcReceiverConfiguration Configuration(ISpSourceSelector selector)
        {
            var settings = new SpDcReceiverSettings();
            SpDcReceiverSettings.SetDefault(settings);
            return new DcReceiverConfiguration { Settings = settings, SourceSelector = selector };
        }

        [Fact]
        public void SourcesAreGroupedBySiteAddress_OtherTypesRefusedAndBadAddressesReported()
        {
            var receiver = new Probe(new SourceList(), Configuration(new AllBut("https://t.sharepoint.com/sites/refused")));
            var reported = new List<Exception>();
            receiver.DcReceiveCommonErrorEvent += (s, severity, ex) => reported.Add(ex);

            var groups = receiver.Group(new[]
            {
                new Source(1, "https://t.sharepoint.com/sites/a", 300),
                new Source(2, "https://t.sharepoint.com/sites/b"),
                new Source(3, "https://t-my.sharepoint.com/personal/u", 300),
                new Source(4, "https://t.sharepoint.com/sites/file-share", 200),
                new Source(5, "https://t.sharepoint.com/sites/refused", 300),
                new Source(6, "not an address", 300),
            });

            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { 1, 2 }, groups.Single(g => g.Key.UrlStartPath == "https://t.sharepoint.com").Value.OrderBy(i => i));
            Assert.Equal(new[] { 3 }, groups.Single(g => g.Key.UrlStartPath == "https://t-my.sharepoint.com").Value);
            Assert.Single(reported);
        }

        [Fact]
        public void AReceiverWhoseStoreCannotOpenReportsTheFailureAndStops()
        {
            var store = Path.Combine(Path.GetTempPath(), "p124-" + Guid.NewGuid().ToString("N"), "dc.db");
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            var receiver = new DcReceiver(new SourceList(new Source(1, "https://t.sharepoint.com/sites/a", 300)), store,
                Configuration(new AllBut(null)), Log());
            var failed = new ManualResetEventSlim();
            receiver.DcReceiveCommonErrorEvent += (s, severity, ex) => { if (severity == SeverityLevel.Error) failed.Set(); };

            try
            {
                receiver.Start();
                Assert.True(failed.Wait(TimeSpan.FromSeconds(30)));

                var stopped = new ManualResetEventSlim();
                receiver.StopAsync(stopped.Set);
                Assert.True(stopped.Wait(TimeSpan.FromSeconds(30)));
                Assert.NotEmpty(receiver.Errors);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(store), true);
            }
        }
    }
}
