/*
 * Serves documents from a snapshot file through the IIxdevoService interface, exposing each web
 * read from the snapshot as a numbered source and streaming matching documents in pages.
 * ReadSources builds the web index once; ReadDocuments then lazily walks those webs, keeps only
 * documents whose URLs fall under the filter's start path, and attaches taxonomy and timestamp
 * from the injected classifier. Paging state lives in per-token enumerators held in a dictionary
 * until Dispose releases them together with the reader. ReadTaxonomies returns an empty array, and
 * the remaining read methods throw NotSupportedException.
 */
namespace Ellavan.O365.Spa.DcLib.Utils
{
    using Ellavan.Common.DcLib;
    using Ellavan.Common.DcLib.Ixdevo;
    using Ellavan.O365.Spa.DcLib.Ixdevo;
    using Ellavan.O365.Spa.Sit.Upload;
    using System;
    using System.Collections.Generic;

    public class SitSnapshotIxdevoService : IIxdevoService<Document, ContainerStat>, IDisposable
    {
        private readonly string _filePath;
        private readonly SnapshoReaderSlim _reader;
        private readonly ISitClassifier _classifier;
        /// <summary>
        /// Web URL to numeric id, keyed with the injected URL comparer so equality and duplicate
        /// detection follow its rules; filled once by InitializeWebs.
        /// </summary>
        private Dictionary<string, int> _webs;
        private readonly IEqualityComparer<string> _urlComparer;
        /// <summary>
        /// One live enumerator per paging token; entries stay here until Dispose.
        /// </summary>
        private Dictionary<Guid, IEnumerator<Document>> _documentsEnums = new Dictionary<Guid, IEnumerator<Document>>();
        private bool _webIndexInitialized = false;
        private int _pageSize = 500;
        private bool _disposed = false;

        public SitSnapshotIxdevoService(string filePath, ISitClassifier sitc, IEqualityComparer<string> urlComp)
        {
            _filePath = filePath;
            _classifier = sitc;
            // The reader is opened here and released only in Dispose.
            _reader = new SnapshoReaderSlim(filePath);
            _urlComparer = urlComp;
            _webs = new Dictionary<string, int>(urlComp);
        }

        public string FilePath => _filePath;

        public string ImplId => GetType().FullName;

        public virtual ICollection<Taxonomy> ReadTaxonomies()
        {
            return new Taxonomy[0];
        }

        /// <summary>
        /// Double-checked: the outer test skips the lock once built, the inner test stops a second
        /// thread that waited on the lock from rebuilding.
        /// </summary>
        private void InitializeWebs()
        {
            if (_webIndexInitialized)
                return;
            lock (_webs)
            {
                if (_webIndexInitialized)
                    return;
                _webs.Clear();
                // Ids follow reader order, so the first web gets 0 and the second gets 1; Add
                // throws if two URLs are equal under the comparer.
                int id = 0;
                foreach (var web in _reader.ReadWebs())
                {
                    _webs.Add(web, id++);
                }
                _webIndexInitialized = true;
            }
        }

        public virtual ICollection<Source> ReadSources()
        {
            InitializeWebs();
            var result = new List<Source>();
            foreach (var item in _webs)
            {
                // The id passed here is the same value LoadDocuments puts into each Document,
                // which links documents back to their source.
                result.Add(new Source(item.Value, item.Key, 300));
            }
            return result;
        }

        public virtual ICollection<Source> ReadSources(int typeId)
        {
            throw new NotSupportedException();
        }

        public virtual ICollection<SourceStat> ReadSourceStats()
        {
            throw new NotSupportedException();
        }

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        /// <summary>
        /// A null token starts a new stream and receives its key; passing that token back resumes
        /// the same enumerator at the next page.
        /// </summary>
        public ICollection<ClassifiedDocument<Document>> ReadDocuments(DocumentFilter flt, ref string token)
        {
            if (flt.SourceId != null)
                throw new NotSupportedException(Strings.TheDocumentSourceIdMustBeEqualNullForThisCsvDCPlugin);
            IEnumerator<Document> enumerator;
            if (token == null)
            {
                var key = Guid.NewGuid();
                token = key.ToString();
                // Enumeration is lazy, so nothing is read yet; it walks _webs as ReadSources left
                // it, and yields nothing if ReadSources has not run.
                enumerator = LoadDocuments(flt.UrlStartPath).GetEnumerator();
                _documentsEnums.Add(key, enumerator);
            }
            else
            {
                Guid key;
                if (!Guid.TryParse(token, out key))
                    throw new ArgumentException(Strings.InvalidToken);
                if (!_documentsEnums.TryGetValue(key, out enumerator))
                    throw new ArgumentOutOfRangeException(Strings.TokenDoesNotMatchAnyOpenedStream, token, null);

            }
            var result = new List<ClassifiedDocument<Document>>();
            // With PageSize zero or negative the list comes back empty without advancing; a page
            // with fewer than PageSize items means MoveNext returned false and the stream is
            // exhausted.
            while (result.Count < PageSize && enumerator.MoveNext())
            {
                // The classifier is queried twice per document, both times with the document URL.
                result.Add(new ClassifiedDocument<Document>(enumerator.Current, _classifier.GetTaxList(enumerator.Current.Url), _classifier.GetTimestamp(enumerator.Current.Url)));
            }
            return result;
        }

        private bool IsUnderWebUrl(string url, string fltUrlStartPath)
        {
            if (fltUrlStartPath.Length > url.Length)
                return false;
            return _urlComparer.Equals(url.Substring(0, fltUrlStartPath.Length), fltUrlStartPath);
        }

        private bool IsUnderFltUrl(string webUrl, string urlStartPath)
        {
            var len = Math.Min(webUrl.Length, urlStartPath.Length);
            return _urlComparer.Equals(webUrl.Substring(0, len), urlStartPath.Substring(0, len));
        }

        /// <summary>
        /// Each web's documents are read only when enumeration reaches that web.
        /// </summary>
        private IEnumerable<Document> LoadDocuments(string fltUrlStatPath)
        {
            foreach (var web in _webs)
            {
                if (!IsUnderFltUrl(web.Key, fltUrlStatPath))
                    continue;
                foreach (var item in _reader.ReadWebDocuments(web.Key))
                {
                    if (!IsUnderWebUrl(item.Key, fltUrlStatPath))
                        continue;
                    Guid? uidGuid = null;
                    Guid guid;
                    // A null or unparseable unique id leaves the Document with a null Guid.
                    if (item.Value != null && Guid.TryParse(item.Value, out guid))
                        uidGuid = guid;
                    yield return new Document(web.Value, item.Key, uidGuid);
                }
            }
        }

        public ICollection<ChildPage> ReadChildPages(int parentPageId, ref string token)
        {
            throw new NotSupportedException();
        }

        public ContainerStat ReadContainerStats(int pageId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs once; disposes every open enumerator, then the reader.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var item in _documentsEnums.Values)
                    {
                        item.Dispose();
                    }
                    _reader.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
