/*
 * Adapts IxdevoRestApiReader to the service interfaces. Each Begin method starts a reader call and
 * returns it inside WrappedAsyncResult, and the matching End method unwraps that result and
 * finishes the read. It then parses api/result into model objects. The callback is also wrapped,
 * so the IAsyncResult the caller's callback receives can be passed straight to the End method. For
 * paged reads the wrapper also carries the request's token, which lets the End method compare it
 * with the response and build the token for the next page. Page-size settings pass straight
 * through to the reader.
 */
namespace Ellavan.Common.DcLib.Ixdevo.RestApi
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using Ellavan.Common.DcLib.Utils;
    using Ellavan.Common.SitLib.AsyncUtil;
    using Ellavan.Common.SitLib.Utils;

    /// <summary>
    /// Variant for callers that need no extended container statistics; it fixes TContainerStat to
    /// ContainerStat.
    /// </summary>
    public abstract class IxdevoRestApiService2<TDocument> : IxdevoRestApiService2<TDocument, ContainerStat>, IIxdevoService2<TDocument>
    {
        protected IxdevoRestApiService2(IxdevoConnection conn, ILog trace) : base(conn, trace)
        {
        }

        /// <summary>
        /// Returns the already-built base statistics unchanged and ignores the document.
        /// </summary>
        protected override ContainerStat ConvertContainerStats(XmlDocument xd, ContainerStat cs)
        {
            return cs;
        }
    }
 
    /// <summary>
    /// Base for the service: it sends reads through IxdevoRestApiReader, records the server version
    /// from each response, turns server errors into RestApiException and logs the whole document
    /// when parsing fails. Subclasses convert documents and container statistics.
    /// </summary>
    public abstract class IxdevoRestApiService2<TDocument, TContainerStat> : 
        IIxdevoService2<TDocument, TContainerStat>, IPersist, IIxdevoVersionProvider, IIxdevoPagingSettings, ICustomInterface 
        where TContainerStat : ContainerStat     
    {
        /// <summary>
        /// Created in the constructor from the connection's settings; it is the only path to the
        /// server, and the page sizes are stored on it.
        /// </summary>
        protected readonly IxdevoRestApiReader reader;
        protected readonly ILog trace = null;

        /// <summary>
        /// Holds the version from the most recently finished response; it stays null until an End
        /// method has parsed one.
        /// </summary>
        private Version version;

        public IxdevoRestApiService2(IxdevoConnection conn, ILog trace)
        {
            if(conn == null)
                throw new ArgumentNullException("conn");
            if(trace == null)
                throw new ArgumentNullException("trace");

            this.reader = new IxdevoRestApiReader(conn.Settings);
            this.trace = trace;
        }

        /// <summary>
        /// Returns this instance when it implements T, otherwise null.
        /// </summary>
        public T GetInterface<T>()
                    where T:class
        {
            return this as T;
        }

        public Version IxdevoVersion
        {
            get { return this.version; }
        }

        private void SetVersion(Version version)
        {
            this.version = version;
        }

        /// <summary>
        /// Delegates to the reader, so a new value takes effect on the next BeginReadDocuments.
        /// </summary>
        public int DocPageSize
        {
            get
            {
                return reader.DocPageSize;
            }
            set
            {
                reader.DocPageSize = value;
            }
        }

        public int ChildDocPageSize
        {
            get
            {
                return reader.ChildDocPageSize;
            }
            set
            {
                reader.ChildDocPageSize = value;
            }
        }

        /// <summary>
        /// A missing api/error/code node or a code that is not an integer makes the parse throw;
        /// the document is then logged and that exception rethrown. A code of 0 means success. Any
        /// other code throws RestApiException, which is rethrown unchanged without logging the
        /// document.
        /// </summary>
        private void CheckForRestError(XmlDocument xd)
        {
            try
            {
                var code = int.Parse(xd["api"]["error"]["code"].InnerText);

                if (code == 0)
                    return; // no error

                var message = xd["api"]["error"]["message"].InnerText;

                throw new RestApiException(code, message);
            }
            catch(Exception ex)
            {
                if (ex is RestApiException)
                    throw;

                this.TraceDocumentOnParseError(xd);
                throw;
            }
        }

        /// <summary>
        /// Every End method calls this before CheckForRestError, so a response without a parsable
        /// api/version fails here even if it also holds an error code.
        /// </summary>
        protected void UpdateVersion(XmlDocument xd)
        {
            try
            {
                var v = new Version(xd["api"]["version"].InnerText);
          
                this.SetVersion(v);

            }
            catch(Exception)
            {
                this.TraceDocumentOnParseError(xd);
                throw;
            }
        }

        /// <summary>
        /// The wrapper carries no extra state, so GetState returns null for results made here.
        /// </summary>
        protected static IAsyncResult Wrap(IAsyncResult iar)
        {
            return new WrappedAsyncResult(iar);
        }

        /// <summary>
        /// Undoes Wrap, and also the WrapCallback wrapper, to recover the reader's own IAsyncResult
        /// that EndRead and Abort need.
        /// </summary>
        protected static IAsyncResult Unwrap(IAsyncResult iar)
        {
            return AsyncResultBase.CastAsyncResult<WrappedAsyncResult>(iar).GetInnerResult();
        }

        private static AsyncCallback WrapCallback(AsyncCallback cb, object wrapState)
        {
            if (cb == null)
                return null;
            // The callback gets a new wrapper around the completed inner result. It carries the
            // same extra state as the wrapper the Begin method returned, so either one works with
            // the End methods.
            return ar => cb(new WrappedAsyncResult(ar, wrapState));
        }

        #region INDCTaxonomyService

        protected abstract ICollection<ClassifiedDocument<TDocument>> ConvertDocuments(XmlDocument xd);
        protected abstract TContainerStat ConvertContainerStats(XmlDocument xd, ContainerStat cs);
 
        public IAsyncResult BeginReadTaxonomies(AsyncCallback cb, Object state)
        {
            return Wrap(this.reader.BeginReadTaxonomies(WrapCallback(cb, null), state));
        }

        /// <summary>
        /// Order in each End method: unwrap, finish the read, record the version, check the error
        /// code, then parse. The parse step logs the document and rethrows on any failure.
        /// </summary>
        public ICollection<Taxonomy> EndReadTaxonomies(IAsyncResult iar)
        {
            var retXd = IxdevoRestApiReader.EndRead(Unwrap(iar));
            this.UpdateVersion(retXd);
            this.CheckForRestError(retXd);

            // parse XmlDocs

            try
            {
                var taxs = new List<Taxonomy>();

                foreach (XmlNode xn in retXd["api"]["result"])
                {
                    // A missing name or typeId element surfaces as an exception here and is logged
                    // below.
                    taxs.Add(new Taxonomy(xn["name"].InnerText, int.Parse(xn["typeId"].InnerText)));
                }

                return taxs;
            }
            catch (Exception)
            {
                this.TraceDocumentOnParseError(retXd);
                throw;
            }

        }

        #endregion INDCTaxonomyService

        #region INDCMazzyService

        public IAsyncResult BeginReadSources(AsyncCallback cb, Object state)
        {
            return Wrap(this.reader.BeginReadSources(WrapCallback(cb, null), state));
        }

        public IAsyncResult BeginReadSources(int typeId, AsyncCallback cb, Object state)
        {
            return Wrap(this.reader.BeginReadSources(typeId, WrapCallback(cb, null), state));
        }

        public ICollection<Source> EndReadSources(IAsyncResult iar)
        {
            var retXd = IxdevoRestApiReader.EndRead(Unwrap(iar));
            this.UpdateVersion(retXd);
            this.CheckForRestError(retXd);

            // parse XmlDocs

            try
            {
                var srs = new List<Source>();

                foreach (XmlNode xn in retXd["api"]["result"])
                {
                    // The first constructor argument is read from the "typeId" element and the
                    // third from "appTypeId".
                    srs.Add(new Source(
                            int.Parse(xn["typeId"].InnerText),
                            xn["name"].InnerText,
                            int.Parse(xn["appTypeId"].InnerText)
                            ));
                }

                return srs;
            }
            catch (Exception)
            {
                this.TraceDocumentOnParseError(retXd);
                throw;
            }
        }

        #endregion INDCMazzyService

        #region INDCMazzyService

        public IAsyncResult BeginReadSourceStats(AsyncCallback cb, Object state)
        {
            return Wrap(this.reader.BeginReadSourceStats(WrapCallback(cb, null), state));
        }

        public ICollection<SourceStat> EndReadSourceStats(IAsyncResult iar)
        {
            var retXd = IxdevoRestApiReader.EndRead(Unwrap(iar));
            this.UpdateVersion(retXd);
            this.CheckForRestError(retXd);

            // parse XmlDocs

            try
            {
                var ss = new List<SourceStat>();

                // Statistics are read from the importedItems children inside api/result, not from
                // api/result directly.
                foreach (XmlNode xn in retXd["api"]["result"]["importedItems"])
                {
                    ss.Add(new SourceStat(
                                int.Parse(xn["iID"].InnerText),
                                int.Parse(xn["iIndexedDocs"].InnerText),
                                int.Parse(xn["iMaxConnectorLvl"].InnerText)
                            )
                        );
                }

                return ss;
            }
            catch (Exception)
            {
                this.TraceDocumentOnParseError(retXd);
                throw;
            }

        }

        #endregion INDCMazzyStatService

        #region INDCMazzyIndexService

        public IAsyncResult BeginReadDocuments(DocumentFilter filter, string token, AsyncCallback cb, Object state)
        {
            // A token that fails to parse becomes a new Token, so the request starts without a
            // paging reference from the caller's token.
            Token t;
            if (!SerializationHelper<Token>.TryParse(token, out t))
                t = new Token();

            // The Token goes both into the returned wrapper and into the callback wrapper, so
            // EndReadDocuments can read it back through GetState.
            return new WrappedAsyncResult(
                this.reader.BeginReadDocuments(filter, t.PagingReference, WrapCallback(cb, t), state),
                t
            );
        }

        public ICollection<ClassifiedDocument<TDocument>> EndReadDocuments(IAsyncResult iar, out string token)
        {
            var wrapper = AsyncResultBase.CastAsyncResult<WrappedAsyncResult>(iar);

            var retXd = IxdevoRestApiReader.EndRead(wrapper.GetInnerResult());
            this.UpdateVersion(retXd);
            this.CheckForRestError(retXd);

            // parse XmlDocs

            try
            {     
                // Both elements must be present even on the last page; if either is missing, the
                // document is logged and the read fails.
                var paging = retXd["api"]["result"]["pagingRef"].InnerText;
                var indexBuildTs = retXd["api"]["result"]["lastIndexRebuildTs"].InnerText;

                var tryTok = (Token)wrapper.GetState();
                var prevLastIndexRebuilTs = tryTok.LastIndexRebuildTs;
                var prevPagingReference = tryTok.PagingReference;

               
                // This only applies when a page was requested with a reference. If the index
                // rebuild timestamp has changed since the token was made, for example from A to B,
                // paging can't continue and PageIndexRebuildException is thrown. A first page,
                // which has no reference, accepts any timestamp.
                if (!String.IsNullOrEmpty(prevPagingReference) && indexBuildTs != prevLastIndexRebuilTs)
                {
                    throw new PageIndexRebuildException(prevLastIndexRebuilTs, indexBuildTs);
                }
                else
                {
                    // When the server returns the null marker but a reference was sent, the
                    // previous reference is kept, so the new token does not lose the last known
                    // position.
                    if (paging == Constants.NullString && !String.IsNullOrEmpty(prevPagingReference))
                        paging = prevPagingReference;
                }

                // The new token stores the current rebuild timestamp so the next page request can
                // be checked against it.
                token = SerializationHelper<Token>.Serialize(new Token(indexBuildTs, paging));

                return this.ConvertDocuments(retXd);
            }
            catch (Exception ex)
            {
                // Rethrown without logging the document, because the response itself parsed
                // correctly.
                if (ex is PageIndexRebuildException)
                    throw;

                this.TraceDocumentOnParseError(retXd);
                throw;
            }
        }

        public IAsyncResult BeginReadChildPages(int parentPageId, string token, AsyncCallback cb, Object state)
        {

            // Unlike document paging, the raw token string is passed on to the reader and kept as
            // the wrapper state without being parsed.
            return new WrappedAsyncResult(this.reader.BeginReadChildPages(parentPageId, token, WrapCallback(cb, token), state), token);
        }

        public ICollection<ChildPage> EndReadChildPages(IAsyncResult iar, out string token)
        {
            var wrapper = AsyncResultBase.CastAsyncResult<WrappedAsyncResult>(iar);

            var retXd = IxdevoRestApiReader.EndRead(wrapper.GetInnerResult());

            this.UpdateVersion(retXd);
            this.CheckForRestError(retXd);

            // parse XmlDocs

            try
            {
                var paging = retXd["api"]["result"]["pagingRef"].InnerText;
                var prevpagingReference = (String)wrapper.GetState();
                // A null marker from the server means the token that was sent comes back
                // unchanged. That token may itself be null or empty.
                if (paging == Constants.NullString)
                    paging = prevpagingReference;
                token = paging;

       
                var cps = new List<ChildPage>();
          
                foreach (XmlNode xn in retXd["api"]["result"]["documentChilds"])
                {
                    // Children come in two shapes: with childPageId/childPageCaption or with
                    // pageId/pageCaption. Both shapes must have typePageId.
                    if (xn["childPageId"] != null)
                    {
                        cps.Add(new ChildPage(
                                int.Parse(xn["childPageId"].InnerText),
                                xn["childPageCaption"].InnerText,
                                int.Parse(xn["typePageId"].InnerText)
                                ));
                    }
                    else
                    {
                        cps.Add(new ChildPage(
                                int.Parse(xn["pageId"].InnerText),
                                xn["pageCaption"].InnerText,
                                int.Parse(xn["typePageId"].InnerText)
                                ));
                    }
    
                }

                return cps;
              }
            catch (Exception)
            {
                this.TraceDocumentOnParseError(retXd);
                throw;
            }
        }

        public IAsyncResult BeginReadContainerStats(int pageId, AsyncCallback cb, Object state)
        {
            return Wrap(this.reader.BeginReadContainerStats(pageId, WrapCallback(cb, null), state));
        }

        /// <summary>
        /// Builds a base ContainerStat from the childTypesStatistics entries and then lets the
        /// subclass turn it into TContainerStat; the subclass also gets the full document.
        /// </summary>
        public TContainerStat EndReadContainerStats(IAsyncResult iar)
        {
            var retXd = IxdevoRestApiReader.EndRead(Unwrap(iar));

            this.UpdateVersion(retXd);
            this.CheckForRestError(retXd);

            try
            {
                // parse XmlDocs
                var tcs = new List<TaxonomyCount>();

                foreach (XmlNode xn in retXd["api"]["result"]["childTypesStatistics"])
                {
                    tcs.Add(new TaxonomyCount(
                                int.Parse(xn["iIndexedDocs"].InnerText),
                                int.Parse(xn["iMaxConnectorLvl"].InnerText)
                        )
                    );
                }

                var cs = new ContainerStat(tcs);

                return this.ConvertContainerStats(retXd, cs);
            }
            catch (Exception)
            {
                this.TraceDocumentOnParseError(retXd);
                throw;
            }
        }

        /// <summary>
        /// Writes the whole response XML to the error log so the server output that caused the
        /// failure can be inspected.
        /// </summary>
        protected void TraceDocumentOnParseError(XmlDocument xd)
        {
            if (this.trace == null)
                return;
            this.trace.Error("Document parse failed:\r\n" + xd.OuterXml);
        }

        #endregion INDCMazzyIndexService

        /// <summary>
        /// Only works with results returned by this class's Begin methods, since Unwrap expects a
        /// WrappedAsyncResult.
        /// </summary>
        public void Abort(IAsyncResult iar)
        {
            this.reader.Abort(Unwrap(iar));
        }

        #region IPersist

        /// <summary>
        /// Constant identifier for this implementation, exposed through IPersist.
        /// </summary>
        public string ImplId
        {
            get { 
                return "M_IXDEVO_REST_SERV_V2"; 
            }
        }

        #endregion IPersist

        /// <summary>
        /// Keeps the extra state, such as a paging token, apart from AsyncState, so the caller's
        /// own state object stays visible unchanged.
        /// </summary>
        private sealed class WrappedAsyncResult : IAsyncResult
        {
            private readonly IAsyncResult innerResult;
            private readonly object state;

            public WrappedAsyncResult(IAsyncResult iar)
            {
                this.innerResult = iar;
            }
            public WrappedAsyncResult(IAsyncResult iar, object asyncState)
                : this(iar)
            {
                this.state = asyncState;
            }

            public IAsyncResult GetInnerResult()
            {
                return this.innerResult;
            }

            public object GetState()
            {
                return this.state;
            }
            #region IAsyncResult Members

            public bool IsCompleted
            {
                get { return this.GetInnerResult().IsCompleted; }
            }
            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { return this.GetInnerResult().AsyncWaitHandle; }
            }
            /// <summary>
            /// Delegates to the inner result, so callers see the state object they passed to the
            /// Begin method and not the wrapper's extra state.
            /// </summary>
            public object AsyncState
            {
                get { return this.GetInnerResult().AsyncState; }
            }
            public bool CompletedSynchronously
            {
                get { return this.GetInnerResult().CompletedSynchronously; }
            }
            #endregion
        }

    }
}
