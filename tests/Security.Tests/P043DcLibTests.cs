using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Classification service paging (Ellavan.Common.DcLib.Ixdevo): the receivers read a version-2
    /// (Begin/End) service through IxdevoSvcConverter.Convert2To3, page by page with a cursor.
    /// </summary>
    public class P043DcLibTests
    {
        /// <summary>Pages "first" (cursor null, next "p2") and "p2" (last); cursor "rebuilt" fails.</summary>
        private sealed class PagedService : IIxdevoService2<string, ContainerStat>
        {
            public string ImplId => "paged";
            public IAsyncResult BeginReadDocuments(DocumentFilter filter, string token, AsyncCallback cb, object state) => Task.FromResult(token);
            public ICollection<ClassifiedDocument<string>> EndReadDocuments(IAsyncResult iar, out string token)
            {
                var cursor = ((Task<string>)iar).Result;
                if (cursor == "rebuilt")
                    throw new PageIndexRebuildException();
                token = cursor == null ? "p2" : null;
                return new[] { new ClassifiedDocument<string>(cursor ?? "first", new Taxonomy[0], DateTime.UtcNow) };
            }
            public void Abort(IAsyncResult iar) { }
            public IAsyncResult BeginReadTaxonomies(AsyncCallback cb, object state) => throw new NotSupportedException();
            public ICollection<Taxonomy> EndReadTaxonomies(IAsyncResult iar) => throw new NotSupportedException();
            public IAsyncResult BeginReadSources(AsyncCallback cb, object state) => throw new NotSupportedException();
            public IAsyncResult BeginReadSources(int typeId, AsyncCallback cb, object state) => throw new NotSupportedException();
            public ICollection<Source> EndReadSources(IAsyncResult iar) => throw new NotSupportedException();
            public IAsyncResult BeginReadSourceStats(AsyncCallback cb, object state) => throw new NotSupportedException();
            public ICollection<SourceStat> EndReadSourceStats(IAsyncResult iar) => throw new NotSupportedException();
            public IAsyncResult BeginReadChildPages(int parentPageId, string token, AsyncCallback cb, object state) => throw new NotSupportedException();
            public ICollection<ChildPage> EndReadChildPages(IAsyncResult iar, out string token) => throw new NotSupportedException();
            public IAsyncResult BeginReadContainerStats(int pageId, AsyncCallback cb, object state) => throw new NotSupportedException();
            public ContainerStat EndReadContainerStats(IAsyncResult iar) => throw new NotSupportedException();
        }

        [Fact]
        public void DocumentsArePagedWithTheCursor_WhichAFailedPageLeavesAsItWas()
        {
            var service = IxdevoSvcConverter<string, ContainerStat>.Convert2To3(new PagedService());
            var filter = new DocumentFilter("http://loopback/site", 1);
            string cursor = null;
            var pages = new List<string>();
            do
            {
                foreach (var doc in service.ReadDocuments(filter, ref cursor, null))
                    pages.Add(doc.Doc);
            } while (cursor != null);
            Assert.Equal(new[] { "first", "p2" }, pages);

            cursor = "rebuilt";
            Assert.Throws<PageIndexRebuildException>(() => service.ReadDocuments(filter, ref cursor, null));
            Assert.Equal("rebuilt", cursor);
        }
    }
}
