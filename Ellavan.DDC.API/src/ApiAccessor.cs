/*
 * Reads data from the ixdevo API by building relative request URLs and passing them to the
 * inherited GetJson, which returns the deserialized JSON reply. Most public read methods are
 * paired with a private URL builder. Sensitive documents are collected one source at a time in
 * pages of ten. Each request sends back the paging reference and the last index-rebuild marker
 * from the previous reply. When a reply reports a rebuild, the documents gathered so far for that
 * source are dropped and paging starts again from reference zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DDC.API
{
    public class ApiAccessor : IntegrationApiAccessor, IIxdevoApiDataReader
    {
        /// <summary>
        /// The connection details and the log writer go to the base class, which also supplies the
        /// LogWriter used when a rebuild is detected.
        /// </summary>
        public ApiAccessor(string host, string userName, string password, ILogWriter logWriter)
            : base(host, userName, password, logWriter)
        {
        }

        public IxdevoApiTaxonomiesResponse ReadTaxonomies()
        {
            var requestUrl = GetTaxonomiesRequestUrl();

            return GetJson<IxdevoApiTaxonomiesResponse>(requestUrl);
        }

        private string GetTaxonomiesRequestUrl()
        {
            return "ixdevo/taxonomies";
        }

        public IxdevoApiSourcesResponse ReadSources(int idType)
        {
            var requestUrl = GetSourcesRequestUrl(idType);

            return GetJson<IxdevoApiSourcesResponse>(requestUrl);
        }

        private string GetSourcesRequestUrl(int idType)
        {
            // Unlike the stats URLs, this path has no "ixdevo/" prefix; idType 4 gives
            // "sources?id=4".
            string getSourcesRequestUrlTemplate = "sources?id={0}";
            return string.Format(getSourcesRequestUrlTemplate, idType);
        }

        public IxdevoApiSourcesChildrenResponse ReadSourcesChildren(int pageId, int? pageCount, long? continuationRef)
        {
            var requestUrl = GetSourcesChildrenRequestUrl(pageId, pageCount, continuationRef);

            return GetJson<IxdevoApiSourcesChildrenResponse>(requestUrl);
        }

        /// <summary>
        /// Each source is paged on its own, so a rebuild restart discards only the current source's
        /// documents. The results of all sources are joined in the order the sources are
        /// enumerated.
        /// </summary>
        public IEnumerable<IxdevoDocument> ReadSensitiveDocuments(IEnumerable<IxdevoSource> sources)
        {
            int pageSize = 10;
            var result = new List<IxdevoDocument>();
            
            foreach (var source in sources)
            {
                result.AddRange(GetDocumentsForSource(source.Id, pageSize));
            }

            return result;
        }

        /// <summary>
        /// A null sourceId sends no sourceId parameter, so the request is not limited to one
        /// source.
        /// </summary>
        private IEnumerable<IxdevoDocument> GetDocumentsForSource(int? sourceId, int pageSize)
        {
            var result = new List<IxdevoDocument>();
            // The first request starts at reference 0 with no rebuild marker. Each later request
            // carries the reference and marker from the previous reply.
            long pageReference = 0;
            string lastDatabaseIndexRebuild = string.Empty;
            bool restartPaging = false;
            do
            {
                IxdevoApiDocumentsResponse response = ReadSensitiveDocuments(
                    sourceId,
                    pageSize,
                    pageReference,
                    lastDatabaseIndexRebuild);
                restartPaging = response.Documents.DatabaseRebuiltSinceLastRequest;

                // An empty page ends the loop, unless the index was rebuilt: ReadSensitiveDocuments
                // empties the documents of such a response and paging restarts below.
                if (response.Documents.Documents.Count() == 0 && !restartPaging)
                {
                    break;
                }

                result.AddRange(response.Documents.Documents);
                // The reference and marker are taken even from a rebuild reply, so the restarted
                // sequence sends the new marker.
                pageReference = response.Documents.PagingReference;
                lastDatabaseIndexRebuild = response.Documents.LastDatabaseIndexRebuild;

                // On a rebuild, resetting the reference to 0 and clearing the results makes the
                // next pass fetch from the first page again. The loop keeps going through
                // restartPaging even though the reference is now 0.
                if (response.Documents.DatabaseRebuiltSinceLastRequest)
                {
                    pageReference = 0;
                    result.Clear();
                }
            }
            while (pageReference > 0 || restartPaging);

            // The loop ends only on a reply without a rebuild that either has an empty page or
            // returns a reference of 0 or less.
            return result;
        }

        public IxdevoApiDocumentsResponse ReadSensitiveDocuments(
            int? sourceIdentificator,
            int pageCount,
            long continuationRef,
            string lastDatabaseIndexRebuild)
        {
            // An empty start path is left out of the URL by the five-argument builder.
            string pageUrlStartPath = string.Empty;

            return ReadSensitiveDocuments(
                sourceIdentificator, 
                pageCount,
                continuationRef,
                lastDatabaseIndexRebuild,
                pageUrlStartPath);
        }

        public IxdevoApiDocumentsResponse ReadSensitiveDocuments(
            int? sourceIdentificator,
            int pageCount,
            long continuationRef,
            string lastDatabaseIndexRebuild,
            string pageUrlStartPath)
        {
            var requestUrl = GetSensitiveDocumentsRequestUrl(sourceIdentificator, pageCount, continuationRef, lastDatabaseIndexRebuild, pageUrlStartPath);

            var apiResponse = GetJson<IxdevoApiDocumentsResponse>(requestUrl);
            // A reply flagged as rebuilt has its documents replaced with an empty array, so
            // callers get no documents from it. Its paging reference and rebuild marker are still
            // returned.
            if (apiResponse.Documents.DatabaseRebuiltSinceLastRequest)
            {
                LogWriter.TraceInformation(
                    "Sensitive documents data have been cleared, because a database rebuilt was detected.");
                apiResponse.Documents.Documents = new IxdevoDocument[0];
            }

            return apiResponse;
        }


        public IxdevoApiSourceStatResponse ReadSourcesStat()
        {
            var requestUrl = GetSourcesStatRequestUrl();

            return GetJson<IxdevoApiSourceStatResponse>(requestUrl);
        }

        public IxdevoContainerStatsResponse ReadContainerStats(int pageId)
        {
            // This uses the same "ixdevo/sources" path as ReadSourcesStat, but adds an id query
            // for one page.
            var requestUrl = GetPageStatusRequestUrl(pageId);

            return GetJson<IxdevoContainerStatsResponse>(requestUrl);
        }

        private string GetDocumentsRequestUrl()
        {
            return "ixdevo/documents";
        }

        private string GetPageStatusRequestUrl(int pageId)
        {
            string getPageStatusRequestUrlTemplate = "ixdevo/sources?id={0}";
            return string.Format(getPageStatusRequestUrlTemplate, pageId);
        }

        private string GetSourcesStatRequestUrl()
        {
            return "ixdevo/sources";
        }

        private string GetSourcesChildrenRequestUrl(int pageId, int? pageCount, long? continuationRef)
        {
            string requestUrlTemplate = @"pages/{0}/children?{1}";

            // Only parameters that have a value are kept, and the empty ones are filtered out
            // before joining, so no stray "&" appears. For example, pageId 5, pageCount 20 and a
            // null continuationRef give "pages/5/children?pageCount=20". With both null the result
            // is "pages/5/children?".
            string pageCountUrlTemplate = pageCount.HasValue ? $"pageCount={pageCount}" : string.Empty;
            string continuationRefUrlTemplate = continuationRef.HasValue ? $"continuationRef={continuationRef.Value}" : string.Empty;

            var paginationParameters = string.Join("&", new[] { pageCountUrlTemplate, continuationRefUrlTemplate }.Where(parameter => !string.IsNullOrEmpty(parameter)));

            return string.Format(requestUrlTemplate, pageId, paginationParameters);
        }

        /// <summary>
        /// pageCount and continuationRef are always sent; sourceId is appended last only when
        /// given, e.g. "ixdevo/documents?pageCount=10&amp;continuationRef=0&amp;sourceId=3".
        /// </summary>
        private string GetSensitiveDocumentsRequestUrl(
            int? sourceIdentificator,
            int pageCount,
            long continuationRef)
        {
            string sourceIdentificatorUrlTemplate = sourceIdentificator.HasValue ?
                $"&sourceId={sourceIdentificator}" :
                string.Empty;

            string pageCountUrlTemplate = $"pageCount={pageCount}";
            string continuationRefUrlTemplate = $"continuationRef={continuationRef}";
            string paginationParameters = $"?{pageCountUrlTemplate}&{continuationRefUrlTemplate}{sourceIdentificatorUrlTemplate}";

            return GetDocumentsRequestUrl() + paginationParameters;
        }

        private string GetSensitiveDocumentsRequestUrl(
            int? sourceIdentificator,
            int pageCount,
            long continuationRef,
            string lastDatabaseIndexRebuild,
            string pageUrlStartPath)
        {
            StringBuilder optionalParameters = new StringBuilder();

            // Optional parameters are appended exactly as given, after the base query. With the
            // marker "abc" and an empty start path, the URL ends in
            // "...&lastDatabaseIndexRebuild=abc".
            if (!string.IsNullOrEmpty(lastDatabaseIndexRebuild))
            {
                optionalParameters.Append("&lastDatabaseIndexRebuild=" + lastDatabaseIndexRebuild);
            }

            if (!string.IsNullOrEmpty(pageUrlStartPath))
            {
                optionalParameters.Append("&pageUrlStartPath=" + pageUrlStartPath);
            }

            return this.GetSensitiveDocumentsRequestUrl(sourceIdentificator, pageCount, continuationRef) + optionalParameters.ToString();
        }
    }
}
