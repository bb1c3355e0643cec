using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Async paging (Ellavan.Common.SitLib.AsyncUtil): a paged source read item by item gives every
    /// item of every page in order, skips empty pages, and ends with null once no more data is there.
    /// </summary>
    public class P065AsyncUtilTests
    {
        private sealed class Token : ICancellationToken
        {
            private readonly ManualResetEvent handle = new ManualResetEvent(false);
            public bool IsCancellationRequested => false;
            public WaitHandle WaitHandle => handle;
            public void ThrowIfCancellationRequested() { }
        }

        /// <summary>Paged source over fixed pages, each page fetched on a pool thread; once they are
        /// read it answers with empty pages.</summary>
        private sealed class Pages : IAsyncObject<IEnumerable<string>>
        {
            private readonly Queue<string[]> pages;
            private readonly Func<string[]> next;
            public Pages(params string[][] pages) { this.pages = new Queue<string[]>(pages); next = () => this.pages.Count > 0 ? this.pages.Dequeue() : new string[0]; }
            public bool MoreDataAvailable => pages.Count > 0;
            public IAsyncResult Begin(AsyncCallback callback, object state) => next.BeginInvoke(callback, state);
            public IEnumerable<string> End(IAsyncResult iar) => next.EndInvoke(iar);
            public void Abort(IAsyncResult iar) { }
        }

        [Fact]
        public void PagesAreReadItemByItemUntilNoMoreData()
        {
            var converter = new AsyncObjectPageConverter<string>((IAsyncObject<IEnumerable<string>>)new Pages(new[] { "a", "b" }, new string[0], new[] { "c" }, new string[0]));
            var read = new AsyncFunc<string>(converter.Begin, converter.End, converter.Abort);
            var items = new List<string>();
            // An empty page reads as null while more data is still available.
            while (converter.MoreDataAvailable)
            {
                var item = AsyncFunc<string>.Wait(read, new Token());
                if (item != null)
                    items.Add(item);
            }
            Assert.Equal(new[] { "a", "b", "c" }, items);
        }

        [Fact]
        public void ConvertedItemsEndWithNullOnceTheSourceIsExhausted()
        {
            var converter = new AsyncObjectConverter<string, string>(
                new AsyncObjectPageConverter<string>((IAsyncObject<IEnumerable<string>>)new Pages(new[] { "a", "b" })), s => s.ToUpperInvariant());
            var read = new AsyncFunc<string>(converter.Begin, converter.End, converter.Abort);
            Assert.Equal("A", AsyncFunc<string>.Wait(read, new Token()));
            Assert.Equal("B", AsyncFunc<string>.Wait(read, new Token()));
            var last = Task.Run(() => AsyncFunc<string>.Wait(read, new Token()));
            Assert.True(last.Wait(30000), "the read never completes");
            Assert.Null(last.Result);
        }
    }
}
