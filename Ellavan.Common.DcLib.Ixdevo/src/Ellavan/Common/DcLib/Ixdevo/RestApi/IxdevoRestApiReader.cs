/*
 * Builds request URLs under the "/api/v3/" path of the configured base address and sends
 * authenticated HTTP requests through JsonResponseHelper, following the Begin/End asynchronous
 * pattern. Each Begin method builds a URI, creates a request carrying the configured credential
 * and returns the helper's IAsyncResult. EndRead then turns that result into an XmlDocument, and
 * Abort hands it back to the helper. The two page sizes are read only when a request is built, so
 * changing them affects later requests and not ones already started.
 */
namespace Ellavan.Common.DcLib.Ixdevo.RestApi
{
    using System;
    using System.Net;
    using System.Xml;

    using Ellavan.Common.DcLib.Utils;
    using Ellavan.Common.SitLib.Utils;
    using Ellavan.Common.SitLib.WebUtil;

    public class IxdevoRestApiReader
    {
        protected readonly IxdevoConnectionSettings connSet;
        /// <summary>
        /// Zero or below means no "size" parameter is sent, so the server's default page size
        /// applies; the same holds for the child page size below.
        /// </summary>
        private int _docPageSize = 0;
        private int _childDocPageSize = 0;

        public IxdevoRestApiReader(IxdevoConnectionSettings connSet)
        {
            this.connSet = connSet;
        }

        /// <summary>
        /// Strips trailing slashes from the base URL, the same way CreateLink does.
        /// </summary>
        protected string Prefix
        {
            get { return this.connSet.ConceptQSVirtuaDirUrl.TrimEnd('/'); }
        }

        public int DocPageSize
        {
            get { return this._docPageSize; }
            set { this._docPageSize = value; }
        }

        public int ChildDocPageSize
        {
            get { return this._childDocPageSize; }
            set { this._childDocPageSize = value; }
        }

        /// <summary>
        /// Virtual so a subclass can change how requests are made; every Begin method sends its
        /// request through here, so this is where the credential gets attached.
        /// </summary>
        protected virtual WebRequest CreateRequest(Uri u)
        {
            var req = WebRequest.CreateHttp(u);
            req.Credentials = this.connSet.Cred;

            return req;
        }

        /// <summary>
        /// Trailing slashes are trimmed first so that the base never ends up with a doubled slash;
        /// a base of "X/" or "X" with "ImportedItems" both give "X/api/v3/ImportedItems".
        /// </summary>
        private string CreateLink(string relativeLink)
        {
            var prefix = this.connSet.ConceptQSVirtuaDirUrl.TrimEnd('/');
            var relativeBase = "/api/v3/";

            return $"{prefix}{relativeBase}{relativeLink}";
        }

        public IAsyncResult BeginReadTaxonomies(AsyncCallback cb, Object state)
        {
            var u = new Uri(this.CreateLink("Documents/ApplicationTypes"));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }

        public IAsyncResult BeginReadSources(AsyncCallback cb, Object state)
        {
            var u = new Uri(this.CreateLink("ImportedItems"));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }
        
        public IAsyncResult BeginReadSources(int typeId, AsyncCallback cb, Object state)
        {
            // inclStat is always true here, and the type id filters the imported items.
            var u = new Uri(this.CreateLink( $"ImportedItems?inclStat=true&appTypeId={typeId}"));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }

        public IAsyncResult BeginReadSourceInfo(int srcId, string apiSrcTypeDir, AsyncCallback cb, Object state)
        {
            // The caller chooses the API directory, so the path becomes "{dir}/{srcId}" under the
            // v3 base.
            var u = new Uri(this.CreateLink($"{apiSrcTypeDir}/{srcId}"));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }

        public IAsyncResult BeginReadSourceStats(AsyncCallback cb, Object state)
        {
            var u = new Uri(this.CreateLink("ProccessingStatistics/Summary"));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }

        /// <summary>
        /// The query starts with an empty "q=" value, and each optional parameter is added only
        /// when its input is set: a non-empty start path (URL-encoded), a source id, a non-empty
        /// paging reference and a positive page size.
        /// </summary>
        public IAsyncResult BeginReadDocuments(DocumentFilter filter, string pageRef, AsyncCallback cb, Object state)
        {
            var link = "Documents/Search?q="; //+HTTPENCODED_QRY

            var parts = new System.Collections.Generic.List<string>();
            if (!String.IsNullOrEmpty(filter.UrlStartPath))
            {
                parts.Add("&UrlStartPath=" + WebUtility.UrlEncode(filter.UrlStartPath));
            }

            if (filter.SourceId != null)
            {
                parts.Add($"&appId={filter.SourceId.Value}");
            }

            if (!String.IsNullOrEmpty(pageRef))
            {
                // The paging reference is appended as given, without encoding.
                parts.Add("&fromRef=" + pageRef);
            }

            if(DocPageSize>0)
            {
                parts.Add($"&size={DocPageSize}");
            }

            link +=String.Join("&", parts.ToArray());
            var u = new Uri(this.CreateLink(link));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }

        /// <summary>
        /// An empty or null token is replaced by Constants.NullString, so the "ref" parameter is
        /// always present in the child-pages request.
        /// </summary>
        public IAsyncResult BeginReadChildPages(int parentPageId, string token, AsyncCallback cb, Object state)
        {
            var nt = Constants.NullString;
            if (!String.IsNullOrEmpty(token))
                nt = token;

            var link = $"Documents/{parentPageId}.children?ref={nt}";
            if (ChildDocPageSize > 0)
                link += $"&size={ChildDocPageSize}";

            var u = new Uri(this.CreateLink(link));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }

        public IAsyncResult BeginReadContainerStats(int pageId, AsyncCallback cb, Object state)
        {
            var u = new Uri(this.CreateLink($"Documents/{pageId}/ChildTypesStatistics"));

            return JsonResponseHelper.BeginRead(this.CreateRequest(u), cb, state);
        }

        /// <summary>
        /// Static because it only needs the IAsyncResult to finish the read; callers must pass the
        /// inner result that a Begin method returned.
        /// </summary>
        public static XmlDocument EndRead(IAsyncResult iar)
        {
            return JsonResponseHelper.EndRead(iar);
        }

        public void Abort(IAsyncResult iar)
        {
            JsonResponseHelper.Abort(iar);
        }
    }
}
