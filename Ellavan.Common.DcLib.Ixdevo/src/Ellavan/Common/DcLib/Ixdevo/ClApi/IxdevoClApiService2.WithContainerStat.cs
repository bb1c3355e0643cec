/*
 * Talks to the classification server over an asynchronous Begin/End pattern, turning each XML
 * reply into taxonomy, source, statistics, document or child-page objects. Every End method
 * follows the same order: finish the reader call, refresh the cached server version, check the
 * reply's error code, then parse the body, tracing the whole reply when parsing fails. Reads that
 * depend on taxonomies run inside a composite operation. When the server answers with one
 * particular error code, that operation re-reads taxonomies and retries the request. A token
 * wrapper around the reader's async results carries the paging token sent with a request, so an
 * empty page can keep the caller's position. Abort tells the two wrapper kinds apart and cancels
 * the matching underlying work.
 */
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.Utils;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Ellavan.Common.DcLib.Ixdevo.ClApi
{
    /// <summary>
    /// Base client for the classification server: each Begin/End pair sends one request through the
    /// reader and parses the IxdevoPacket reply. Subclasses supply document and container-stat
    /// conversion for their own result types.
    /// </summary>
    public abstract class IxdevoClApiService2<TDocument, TContainerStat>
        : IIxdevoService2<TDocument, TContainerStat>, IPersist, IIxdevoVersionProvider, IIxdevoPagingSettings, ICustomInterface
        where TContainerStat : ContainerStat
    {
        /// <summary>
        /// Owns the transport and the paging sizes. It is created once in the constructor from the
        /// connection settings and shared by every request.
        /// </summary>
        protected readonly IxdevoClApiReader reader;
        protected readonly ILog trace;

        /// <summary>
        /// Forwards every IAsyncResult member to the reader's result and adds the paging token sent
        /// with the request. The token is null when the wrapper was built by Wrap or by a callback
        /// wrapped with a null token.
        /// </summary>
        private sealed class TokenAsyncResult : IAsyncResult
        {
            private readonly IAsyncResult inner;
            private readonly string token;

            public TokenAsyncResult(IAsyncResult inner) => this.inner = inner;
            public TokenAsyncResult(IAsyncResult inner, string token) : this(inner) => this.token = token;
            public IAsyncResult Inner() => inner;
            public string Token() => token;

            #region IAsyncResult implementation

            public bool IsCompleted => Inner().IsCompleted;
            public System.Threading.WaitHandle AsyncWaitHandle => Inner().AsyncWaitHandle;
            public object AsyncState => Inner().AsyncState;
            public bool CompletedSynchronously => Inner().CompletedSynchronously;

            #endregion
        }

        /// <summary>
        /// Returns this service cast to T, or null when the service does not implement T.
        /// </summary>
        public T GetInterface<T>() where T : class => this as T;
        
        /// <summary>
        /// Stays null until a reply whose header carries a version element has been parsed.
        /// </summary>
        private Version ixdevoVersion;
        public Version IxdevoVersion => ixdevoVersion;
        private void SetIxdevoVersion(Version value) => ixdevoVersion = value;

        /// <summary>
        /// Holds no state of its own: reading and writing go straight to the shared reader.
        /// </summary>
        public int DocPageSize
        {
            get => reader.DocPageSize;
            set => reader.DocPageSize = value;
        }

        public int ChildDocPageSize
        {
            get => reader.ChildDocPageSize;
            set => reader.ChildDocPageSize = value;
        }

        protected static IAsyncResult Wrap(IAsyncResult iar) => new TokenAsyncResult(iar);
        /// <summary>
        /// Throws from the cast helper when given a result that is not a TokenAsyncResult, so End
        /// methods only accept results produced by this class.
        /// </summary>
        protected static IAsyncResult Unwrap(IAsyncResult iar) => AsyncResultBase.CastAsyncResult<TokenAsyncResult>(iar).Inner();
        /// <summary>
        /// Hands the user callback a fresh wrapper around the completed reader result, so an End
        /// call made from inside the callback can unwrap it like the returned result. A null
        /// callback stays null.
        /// </summary>
        private static AsyncCallback WrapCallback(AsyncCallback cb, string token)
            => cb == null ? null : new AsyncCallback(ar => cb(new TokenAsyncResult(ar, token)));

        /// <summary>
        /// Updates the cached server version only when the header carries an IxdevoVersion element;
        /// otherwise the last known version is kept. Parse failures trace the whole reply and
        /// rethrow.
        /// </summary>
        protected void UpdateVersion(XmlDocument xd)
        {
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            try
            {
                if (nav["Header"].GetChild("IxdevoVersion") != null)
                    SetIxdevoVersion(new Version(nav["Header"]["IxdevoVersion"]["Version"].Value));
            }
            catch(Exception)
            {
                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        /// <summary>
        /// Treats error code 0 as success. Any other code throws ClApiException with the reply's
        /// message. That exception is rethrown untraced, while failures to read or parse the header
        /// trace the full reply first.
        /// </summary>
        private void ValidateStatus(XmlDocument xd)
        {
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            try
            {
                var errorCode = int.Parse(nav["Header"]["Response"]["ErrorCode"].Value);

                if (errorCode == 0)
                    return;

                var message = nav["Header"]["Response"]["ErrorMessage"].Value;
                throw new ClApiException(errorCode, message);
            }
            catch (Exception ex)
            {
                if (ex is ClApiException)
                    throw;

                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        #region Classification history

        public IAsyncResult BeginReadTaxonomies(AsyncCallback cb, object state)
            => Wrap(reader.BeginReadTaxonomies(WrapCallback(cb, null), state));

        /// <summary>
        /// Builds one Taxonomy per TaxonomyInfo element, passing the name first and the parsed id
        /// second. A non-numeric id throws, and the reply is traced before the exception is
        /// rethrown.
        /// </summary>
        public ICollection<Taxonomy> EndReadTaxonomies(IAsyncResult iar)
        {
            // Version is updated before the status check so even an error reply refreshes
            // IxdevoVersion.
            var xd = IxdevoClApiReader.EndRead(Unwrap(iar));
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            UpdateVersion(xd);
            ValidateStatus(xd);
            try
            {
                var taxonomies = new List<Taxonomy>();
                var taxonomyList = nav["Body"]["TaxonomyInfoList"];
                foreach (var item in taxonomyList["TaxonomyInfo"])
                {
                    var taxonomy = new Taxonomy(
                        item["TaxonomyName"].Value,
                        int.Parse(item["TaxonomyId"].Value)
                        );
                    taxonomies.Add(taxonomy);
                }
                return taxonomies;
            }
            catch (Exception)
            {
                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        #endregion

        #region Data Sources

        public IAsyncResult BeginReadSources(AsyncCallback cb, object state)
            => Wrap(reader.BeginReadSources(WrapCallback(cb, null), state));

        public IAsyncResult BeginReadSources(int typeId, AsyncCallback cb, object state)
            => throw new NotSupportedException();

        /// <summary>
        /// Mirrors EndReadTaxonomies, but Source takes the parsed id first and the name second. An
        /// empty SourceInfoList gives an empty collection.
        /// </summary>
        public ICollection<Source> EndReadSources(IAsyncResult iar)
        {
            var xd = IxdevoClApiReader.EndRead(Unwrap(iar));
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            UpdateVersion(xd);
            ValidateStatus(xd);
            try
            {
                var sources = new List<Source>();
                var sourceList = nav["Body"]["SourceInfoList"];
                foreach (var item in sourceList["SourceInfo"])
                {
                    var source = new Source(
                        int.Parse(item["SourceId"].Value),
                        item["SourceName"].Value
                        );
                    sources.Add(source);
                }
                return sources;
            }
            catch (Exception)
            {
                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        #endregion

        #region Data Source History

        /// <summary>
        /// Pairs the source-stat request with a taxonomy read. On the retry error code, the
        /// taxonomy list is fetched again before the stats are requested anew.
        /// </summary>
        public IAsyncResult BeginReadSourceStats(AsyncCallback cb, object state)
            => new CompositeAsyncResult(
                    new AsyncFunc<object>(BeginReadSourceStats_, EndReadSourceStats_, Abort),
                    new AsyncFunc<object>(BeginReadTaxonomies, EndReadTaxonomies, Abort),
                    trace, cb, state
                );

        /// <summary>
        /// The composite carries its result as an object, so this cast must match what
        /// EndReadSourceStats_ returns.
        /// </summary>
        public ICollection<SourceStat> EndReadSourceStats(IAsyncResult iar)
            => (ICollection<SourceStat>)AsyncResultBase<object>.End<CompositeAsyncResult>(iar);

        /// <summary>
        /// Unlike the public Begin methods, this passes the callback through unwrapped, because the
        /// composite's own completion handler receives it.
        /// </summary>
        protected IAsyncResult BeginReadSourceStats_(AsyncCallback cb, object state)
            => Wrap(reader.BeginReadSourceStats(cb, state));

        protected ICollection<SourceStat> EndReadSourceStats_(IAsyncResult iar)
        {
            var xd = IxdevoClApiReader.EndRead(Unwrap(iar));
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            UpdateVersion(xd);
            ValidateStatus(xd);
            try
            {
                var sourceStats = new List<SourceStat>();
                var sourceStatList = nav["Body"]["DataSourceStatList"];
                foreach (var item in sourceStatList["DataSourceStat"])
                {
                    // Each entry needs three numeric fields: taxonomy id, count and data source
                    // id. One bad value fails the whole page.
                    var sourceStat = new SourceStat(
                        int.Parse(item["TaxonomyId"].Value),
                        int.Parse(item["TaxonomyCount"].Value),
                        int.Parse(item["DataSourceId"].Value)
                        );
                    sourceStats.Add(sourceStat);
                }
                return sourceStats;
            }
            catch (Exception)
            {
                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        #endregion //Data Source History

        #region Documents

        /// <summary>
        /// The first step returns a Tuple of the documents and the next token, because the
        /// composite carries only one object result. EndReadDocuments unpacks that tuple.
        /// </summary>
        public IAsyncResult BeginReadDocuments(DocumentFilter filter, string token, AsyncCallback cb, object state)
            => new CompositeAsyncResult(new AsyncFunc<object>(
                                        (a, c) => BeginReadDocuments_(filter, token, a, c),
                                        ar => Tuple.Create(EndReadDocuments_(ar, out var t), t),
                                        Abort),
                                   new AsyncFunc<object>(BeginReadTaxonomies, EndReadTaxonomies, Abort),
                                   trace, cb, state);

        public ICollection<ClassifiedDocument<TDocument>> EndReadDocuments(IAsyncResult iar, out string token)
        {
            // Token is assigned only when End succeeds. If the composite throws, for example with
            // PageIndexRebuildException, the caller gets no token.
            var result = (Tuple<ICollection<ClassifiedDocument<TDocument>>, string>)AsyncResultBase<object>.End<CompositeAsyncResult>(iar);
            token = result.Item2;
            return result.Item1;
        }

        /// <summary>
        /// Keeps the request token in the wrapper so EndReadDocuments_ can fall back to it when the
        /// page comes back empty.
        /// </summary>
        protected IAsyncResult BeginReadDocuments_(DocumentFilter filter, string token, AsyncCallback cb, object state)
            => new TokenAsyncResult(reader.BeginReadDocuments(filter, token, cb, state), token);

        /// <exception cref="PageIndexRebuildException" />
        /// <exception cref="ClApiException" />
        protected ICollection<ClassifiedDocument<TDocument>> EndReadDocuments_(IAsyncResult iar, out string token)
        {
            var tokenResult = AsyncResultBase.CastAsyncResult<TokenAsyncResult>(iar);
            var xd = IxdevoClApiReader.EndRead(tokenResult.Inner());
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            UpdateVersion(xd);
            ValidateStatus(xd);
            try
            {
                // NextToken is read before the rebuild flag, so a missing NextToken element fails
                // parsing even on a reply that asks for a rebuild.
                token = nav["Body"]["NextToken"].Value;
                var rebuildRequired = bool.Parse(nav["Body"]["RebuildRequired"].Value);
                // A rebuild request is passed out as PageIndexRebuildException without tracing the
                // reply, so callers can handle it apart from parse errors.
                if (rebuildRequired)
                    throw new PageIndexRebuildException();

                var listOfDocuments = ConvertDocuments(xd);
                // An empty page keeps the caller's position. For example, request token "A",
                // server NextToken "B" and zero documents give back "A", so the next poll starts
                // from the same place. With a null or empty request token, the server's token is
                // used.
                if (listOfDocuments.Count == 0 && !string.IsNullOrEmpty(tokenResult.Token()))
                    token = tokenResult.Token();

                return listOfDocuments;
            }
            catch(Exception ex)
            {
                if (ex is PageIndexRebuildException)
                    throw;

                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        /// <summary>
        /// Subclasses map the raw reply into their own document type. Exceptions thrown here are
        /// traced and rethrown by EndReadDocuments_.
        /// </summary>
        protected abstract ICollection<ClassifiedDocument<TDocument>> ConvertDocuments(XmlDocument xd);

        /// <summary>
        /// Runs outside the composite, so no taxonomy refresh or retry happens for child pages. The
        /// returned wrapper and the callback wrapper both carry the request token.
        /// </summary>
        public IAsyncResult BeginReadChildPages(int parentPageId, string token, AsyncCallback cb, object state)
            => new TokenAsyncResult(reader.BeginReadChildPages(parentPageId, token, WrapCallback(cb, token), state), token);

        public ICollection<ChildPage> EndReadChildPages(IAsyncResult iar, out string token)
        {
            var tokenResult = AsyncResultBase.CastAsyncResult<TokenAsyncResult>(iar);
            var xd = IxdevoClApiReader.EndRead(tokenResult.Inner());
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            UpdateVersion(xd);
            ValidateStatus(xd);
            try
            {
                token = nav["Body"]["NextToken"].Value;
                var listOfChildPages = new List<ChildPage>();
                var childPageList = nav["Body"]["ChildPageInfoList"];
                foreach (var item in childPageList["ChildPage"])
                {
                    var childPage = new ChildPage(
                        int.Parse(item["ChildPageId"].Value),
                        item["ChildPageName"].Value,
                        int.Parse(item["ChildPageTypeId"].Value)
                        );
                    listOfChildPages.Add(childPage);
                }
                // Unlike documents, an empty child-page list always falls back to the request
                // token, even when that token is null or empty.
                if (listOfChildPages.Count == 0)
                    token = tokenResult.Token();
                return listOfChildPages;
            }
            catch (Exception)
            {
                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        #endregion

        #region Container statistics

        /// <summary>
        /// Same retry pairing as source stats. The page id is captured by the lambda, so a retry
        /// reuses the same page.
        /// </summary>
        public IAsyncResult BeginReadContainerStats(int pageId, AsyncCallback cb, object state) =>
            new CompositeAsyncResult(new AsyncFunc<object>(
                                        (a, c) => BeginReadContainerStats_(pageId, a, c),
                                        EndReadContainerStats_,
                                        Abort),
                                    new AsyncFunc<object>(BeginReadTaxonomies, EndReadTaxonomies, Abort),
                                    trace, cb, state);

        public TContainerStat EndReadContainerStats(IAsyncResult iar) => (TContainerStat)AsyncResultBase<object>.End<CompositeAsyncResult>(iar);

        protected IAsyncResult BeginReadContainerStats_(int pageId, AsyncCallback cb, object state)
            => Wrap(reader.BeginReadContainerStats(pageId, cb, state));

        protected TContainerStat EndReadContainerStats_(IAsyncResult iar)
        {
            var xd = IxdevoClApiReader.EndRead(Unwrap(iar));
            var nav = new Navigator(xd.SelectSingleNode("/IxdevoPacket"));
            UpdateVersion(xd);
            ValidateStatus(xd);
            try
            {
                var sourceStats = new List<TaxonomyCount>();
                // The variable names say source stats, but these are per-taxonomy counts from the
                // page's PageStatistics element.
                var sourceStatList = nav["Body"]["PageStatistics"];
                foreach (var item in sourceStatList["TaxonomyCount"])
                {
                    // Entries named TaxonomyTotal are skipped, so only per-taxonomy counts reach
                    // the ContainerStat.
                    if (item.Name == "TaxonomyTotal")
                        continue;
                    var sourceStat = new TaxonomyCount(
                        int.Parse(item["TaxonomyId"].Value),
                        int.Parse(item["TaxonomyCount"].Value) );
                    sourceStats.Add(sourceStat);
                }

                // The base ContainerStat is built here. The subclass then enriches it from the
                // same reply into its own TContainerStat.
                var cs = new ContainerStat(sourceStats);
                return ConvertContainerStats(xd, cs);
            }
            catch (Exception)
            {
                TraceDocumentOnParseError(xd);
                throw;
            }
        }

        protected abstract TContainerStat ConvertContainerStats(XmlDocument xd, ContainerStat cs);

        #endregion //Container statistics

        /// <summary>
        /// Does nothing when no trace is set. The constructor rejects a null trace, so with that
        /// constructor this always logs.
        /// </summary>
        protected void TraceDocumentOnParseError(XmlDocument xd) => trace?.Error("Unhandled IXDEVO response with content: " + xd.OuterXml);

        #region Misc

        /// <summary>
        /// Accepts only results created by this class: token wrappers cancel the reader call, and
        /// composites cancel their own steps. Any other result type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Abort(IAsyncResult iar)
        {
            if (iar == null)
                throw new ArgumentNullException(nameof(iar));

            if (iar is TokenAsyncResult tokenResult)
            {
                reader.Abort(tokenResult.Inner());
                return;
            }
            if (iar is CompositeAsyncResult compositeResult)
            {
                compositeResult.Abort();
                return;
            }

            throw new ArgumentOutOfRangeException(nameof(iar), iar.GetType(), null);
        }

        public string ImplId => LogStrings.ik(-1764771014);

        #endregion //Misc

        /// <summary>
        /// Both arguments are required. The connection is used only for its settings, to build the
        /// reader.
        /// </summary>
        public IxdevoClApiService2(IxdevoConnection conn, ILog trace)
        {
            if (conn == null)
                throw new ArgumentNullException(nameof(conn));
            if (trace == null)
                throw new ArgumentNullException(nameof(trace));

            reader = new IxdevoClApiReader(conn.Settings);
            this.trace = trace;
        }

        /// <summary>
        /// Runs the main request as an iterator-driven async operation, optionally after a taxonomy
        /// read. Its Result is the first step's EndInvoke value.
        /// </summary>
        private sealed class CompositeAsyncResult : AsyncYieldResult<object>
        {
            private readonly AsyncFunc<object> first;
            private readonly AsyncFunc<object> second;
            private readonly ILog log;

            public CompositeAsyncResult(AsyncFunc<object> first, AsyncFunc<object> second, ILog log,
                                        AsyncCallback cb, object state) : base(cb, state)
            {
                this.first = first;
                this.second = second;
                this.log = log;
                Init();
            }

            protected override IEnumerable<object> CreateEnum()
            {
                IAsyncResult iar;

                // False on the first pass, so the taxonomy read happens only after the main
                // request has failed with the retry code.
                var isTaxonomyUpdated = false;
                while (true)
                {
                    if (isTaxonomyUpdated)
                    {
                        iar = second.BeginInvoke(OnAsyncEnd, null);
                        // When the call is still pending, the iterator suspends here and resumes
                        // through OnAsyncEnd. The taxonomy result is discarded: EndInvoke only
                        // completes the call and surfaces its errors.
                        if (WaitRequired(second.Abort, iar))
                            yield return null;
                        second.EndInvoke(iar);
                    }

                    iar = first.BeginInvoke(OnAsyncEnd, null);
                    if (WaitRequired(first.Abort, iar))
                        yield return null;
                    try
                    {
                        Result = first.EndInvoke(iar);
                    }
                    catch (Exception ex)
                    {
                        // The retry error may arrive directly or wrapped one level deep as the
                        // inner exception.
                        var ce = ex as ClApiException ?? ex.InnerException as ClApiException;
                        // Only this exact error code starts a retry. Every other failure, and any
                        // exception with no ClApiException at either level, propagates to the
                        // caller.
                        if (ce == null || ce.ErrorCode != unchecked((int)0x80070057))
                            throw;

                        isTaxonomyUpdated = true;
                        log.Warn("New taxonomy detected: " + ex.Message);
                        // Loops back to read taxonomies and then reissue the main request. This
                        // repeats for as long as the server keeps returning that code.
                        continue;
                    }

                    // Reached only after the main step succeeds: completion is signalled once,
                    // then the iterator finishes.
                    OnComplete();
                    yield return null;
                    yield break;
                }
            }
        }
    }
}
