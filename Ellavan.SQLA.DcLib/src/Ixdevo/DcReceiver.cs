/*
 * Pulls the source list, taxonomies and per-table classification stats from an Ixdevo service and
 * groups sources into source sets keyed by instance and database. It then stores classified
 * documents through the base receiver's storage. Consume drives each pass: it refreshes sources
 * and taxonomies on an interval, prunes state for vanished sources and builds a taxonomy count per
 * source id. For each consumer state it then reads either documents page by page with a bookmark
 * or container stats child page by child page. Both paths end in StoreDocument.
 * ContainerDetailsCache holds page names and container details per source and is shared by both
 * paths and FillName, while the URL helpers build and parse the string keys linking sources, pages
 * and documents.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Text;
using System.Text.RegularExpressions;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.DcLib.Storage;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.DcLib.Core;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
    public partial class DcReceiver : DcReceiverBase<Document, ContainerStat<ContainerDetails>, VelleNoSqlDocumentQuery, ErrorTarget>
    {
        /// <summary>
        /// Compiled once and shared by every instance; UrlChoose matches it against a table part
        /// whose markers have already been rewritten, and reads two named groups from the match.
        /// </summary>
        private static readonly Regex UrlSegmentsRegex = new Regex(EncodedStrings.Decode(1630806922), RegexOptions.Compiled | RegexOptions.Singleline);

        #region IDocumentAdapter(s)
        /// <summary>
        /// Maps a Document to the id and url the base receiver keys on: the id comes from the
        /// instance part of Url plus the three numeric ids, the url from names taken from Names
        /// when present and parsed out of Url otherwise.
        /// </summary>
        private sealed class DocumentAdapter2 : IDocumentAdapter<Document>
        {
            public static readonly IDocumentAdapter<Document> Adapter = new DocumentAdapter2();
            public string GetDocumentId(Document doc)
            {
                // Null when the document has no UniqueId; otherwise the uppercased instance from
                // Url joined with the database, schema and table ids.
                return GetUniqueId(doc);
            }

            public string GetDocumentUrl(Document doc)
            {
                string[] uparts;
                // With Names set, only the instance comes from Url; database, schema and table
                // names are used as they are, so Url need not hold a parsable table part.
                if (doc.Names != null)
                {
                    uparts = new string[] { UrlSegmentsFrom3Url(doc.Url), doc.Names.DatabaseName, doc.Names.SchemaName, doc.Names.TableName };
                }
                else
                {
                    // Without Names, all four parts must come from Url; UrlNameParser returns
                    // fewer parts when a separator is missing, and that ends here in
                    // ArgumentException carrying the url.
                    uparts = UrlNameParser(doc.Url);
                    if (uparts.Length != 4)
                    {
                        throw new ArgumentException(doc.Url);
                    }
                }
                return MakeDocumentUrl(uparts);
            }
        }

        /// <summary>
        /// Gives queries the same id and url shapes as documents; the id needs all three numeric
        /// ids of the query and is null if any is missing.
        /// </summary>
        private sealed class QueryDocumentAdapter : IDocumentAdapter<VelleNoSqlDocumentQuery>
        {
            public static readonly IDocumentAdapter<VelleNoSqlDocumentQuery> Instance2 = new QueryDocumentAdapter();
            public string GetDocumentId(VelleNoSqlDocumentQuery query)
            {
                return GetUniqueId(query);
            }

            public string GetDocumentUrl(VelleNoSqlDocumentQuery query)
            {
                return MakeDocumentUrl(query);
            }
        }

        /// <summary>
        /// Both adapters are stateless singletons, so every access returns the same instance.
        /// </summary>
        protected override IDocumentAdapter<Document> DocumentAdapter => DocumentAdapter2.Adapter;

        protected override IDocumentAdapter<VelleNoSqlDocumentQuery> DocumentQueryAdapter => QueryDocumentAdapter.Instance2;
        #endregion

        #region Comparer(s)
        /// <summary>
        /// Compares table identities by their three numeric ids only. Hashes are XORed, so (1,2,3)
        /// and (3,2,1) both hash to 0, since an int hashes to its own value, and are told apart
        /// only by Equals.
        /// </summary>
        private sealed class DocumentIdInfoComparer : IEqualityComparer<DocumentIdInfo>
        {
            public bool Equals(DocumentIdInfo x, DocumentIdInfo y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                return x.DatabaseId == y.DatabaseId &&
                    x.SchemaId == y.SchemaId &&
                    x.TableId == y.TableId;
            }

            public int GetHashCode(DocumentIdInfo obj)
            {
                // A null entry hashes to 0, in line with Equals, where two nulls are equal by
                // reference and one null is unequal.
                if (obj == null) return 0;
                return obj.DatabaseId.GetHashCode() ^
                    obj.SchemaId.GetHashCode() ^
                    obj.TableId.GetHashCode();
            }
        }

        /// <summary>
        /// Treats two documents as the same when their Url strings match ordinally and their
        /// UniqueId triples match; neither argument may be null, since Url is read from both.
        /// </summary>
        private sealed class DocumentIdentityComparer : IEqualityComparer<Document>
        {
            static readonly DocumentIdInfoComparer tableIdsComparer = new DocumentIdInfoComparer();
            public bool Equals(Document x, Document y)
            {
                if (StringComparers.OrdinalComparer.Equals(x.Url, y.Url) &&
                    tableIdsComparer.Equals(x.UniqueId, y.UniqueId)) return true;
                return false;
            }

            public int GetHashCode(Document obj)
            {
                return StringComparers.OrdinalComparer.GetHashCode(obj.Url) ^
                    tableIdsComparer.GetHashCode(obj.UniqueId);
            }
        }

        protected override IEqualityComparer<SourceSet> SourceSetComparer => SourceSetUrlComparer.Instance;

        protected override IEqualityComparer<Taxonomy> TaxonomyComparer => TaxonomyEqualityComparer.Instance;

        /// <summary>
        /// A new comparer is built on every read of this property, wrapping the current
        /// SourceSetComparer.
        /// </summary>
        protected override IEqualityComparer<FeedConsumer> FeedConsumerComparer => new FeedConsumerEqualityComparer(SourceSetComparer);

        protected override IEqualityComparer<string> DocumentUrlComparer => StringComparers.OrdinalComparer;

        protected override IEqualityComparer<ErrorTarget> ErrorTargetComparer => ErrorTarget.Comparer;
        #endregion

        /// <summary>
        /// Groups sources into source sets keyed by the url built from the instance and database in
        /// each source name, collecting the source ids per set. A source with a type other than 800
        /// is skipped; one with no type is kept. Sources refused by the selector are counted in the
        /// total but not matched. A malformed name or any other failure is logged, raised as a
        /// common error and skipped, so one bad source never stops the others.
        /// </summary>
        protected override IDictionary<SourceSet, HashSet<int>> ConvertToSourceSets(IEnumerable<Source> sources)
        {
            var result = new Dictionary<SourceSet, HashSet<int>>(SourceSetComparer);
            var totalSrcCount = 0;
            var matchSrcCount = 0;
            foreach (var src in sources)
            {
                ++totalSrcCount;
                try 
                {
                    if (src.Type.HasValue &&
                        (src.Type.Value != 800)) continue;
                    // UrlSegments returns two parts only when the name starts with the prefix and
                    // holds the instance separator; otherwise it returns zero or one part.
                    var uparts = UrlSegments(src.Name);
                    if (uparts.Length != 2)
                    {
                        trace.Error($"Invalid SQLA source name: {src.Name}");
                        // Caught by the catch below, which logs the source a second time and
                        // raises the common error event.
                        throw new ArgumentException(src.Name);
                    }
                    var instance = uparts[0];
                    var database = uparts[1];

                    if (!sourceSelector.Check(instance, database))
                    {
                        trace.Debug($"DcReceiver.ConvertToSourceSets: bypassed '{instance}', {database}");
                        continue;
                    }

                    // An empty third part gives the url of the whole database, the key that all
                    // sources of this instance and database share.
                    var urlParts = Make3Url(instance, database, string.Empty);
                    var sset = new SourceSet(urlParts);
                    HashSet<int> hset;
                    // Sources the comparer sees as the same set share one HashSet; a repeated
                    // source id is stored once.
                    if (!result.TryGetValue(sset, out hset)) {
                        hset = new HashSet<int>();
                        result.Add(sset, hset);
                    }
                    hset.Add(src.Id);
                    ++matchSrcCount;
                }
                catch (Exception ex)
                {
                    trace.Error(string.Format(
                        "DcReceiver.ConvertToSourceSets: bypassed corrupted source(id, name, type): {0}, {1}, {2}, {3}",
                        src.Id,
                        src.Name,
                        src.Type,
                        ex));
                    this.RaiseDcReceiveCommonErrorEvent(SeverityLevel.Error, ex);
                }
            }
            trace.Info($"DcReceiver.ConvertToSourceSets: {matchSrcCount}/{totalSrcCount} matched/total sources, {result.Count} source sets built.");
            return result;
        }

        #region events
        /// <summary>
        /// Invokes subscribers only when at least one is attached; every constructor attaches one
        /// through InitializeEventHandlers, so Error-severity events also reach AddError.
        /// </summary>
        protected virtual void RaiseDcReceiveErrorEvent(string serverInstance, string dbName, SeverityLevel severity, Exception ex)
        {
            if (this.DcReceiveErrorEvent != null)
            {
                this.DcReceiveErrorEvent(this, serverInstance, dbName, severity, ex);
            }
        }

        protected virtual void RaiseDcReceiveErrorEvent(string serverInstance, SeverityLevel severity, Exception ex)
        {
            // Instance-level errors pass a null database, giving an ErrorTarget that names only
            // the instance.
            RaiseDcReceiveErrorEvent(serverInstance, null, severity, ex);
        }

        public event DcReceiveErrorEventHandler DcReceiveErrorEvent;
        #endregion
        #region private fields
        /// <summary>
        /// Decides which instance and database pairs ConvertToSourceSets keeps.
        /// </summary>
        private readonly VelleNoSqlSourceSelector sourceSelector;
        private DcReceiverSettings settings;
        /// <summary>
        /// Per source set read state (last stored count and last read time), added and dropped in
        /// step with sourceSetToSources by UpdateConsumerStates.
        /// </summary>
        private Dictionary<SourceSet, ConsumerState> consumerStates;
        /// <summary>
        /// Page names and container details per source id, shared by FillName, ConsumeChildPages
        /// and the page-count step of ConsumeConsumerState.
        /// </summary>
        private ContainerDetailsCache containerDetailsCache;
        /// <summary>
        /// Null when built from an IIxdevoService3; ConsumeChildPages then reads pages
        /// synchronously.
        /// </summary>
        protected readonly IIxdevoService2<Document, ContainerStat<ContainerDetails>> ndcsApm;
        /// <summary>
        /// Latest document timestamp seen per source id, used by ConsumeDocuments to evict cached
        /// details of sources that have newer data.
        /// </summary>
        private SourceUpdateTracker sourceUpdateTracker = new SourceUpdateTracker();
        #endregion

        #region ctors
        /// <summary>
        /// UpdateSettings runs before containerDetailsCache exists, so here it only stores settings
        /// and sets the read page size; the cache built below starts with a concurrency limit of 1
        /// and no legacy service, so its reloads are always synchronous.
        /// </summary>
        public DcReceiver(IIxdevoService3<Document, ContainerStat<ContainerDetails>> ndcs, string path, DcReceiverConfiguration config, ILog trace)
            : base(ndcs, path, trace)
        {
            UpdateSettings(config.Settings);
            sourceSelector = config.SourceSelector;
            if (config.IxdevoVersionValidator != null)
            {
                // Replaces the validator only when the configuration supplies one; otherwise the
                // value already held is kept.
                this.versionValidator = config.IxdevoVersionValidator;
            }
            // Keyed with SourceSetComparer so its keys line up with those of sourceSetToSources.
            consumerStates = new Dictionary<SourceSet, ConsumerState>(SourceSetComparer);
            containerDetailsCache = new ContainerDetailsCache(ndcs, DocumentUrlComparer, trace);
            InitializeEventHandlers();
        }

        public DcReceiver(IIxdevoService3<Document, ContainerStat<ContainerDetails>> ndcs, DcReceiverConfiguration config, ILog trace)
            : base(ndcs, trace)
        {
            UpdateSettings(config.Settings);
            sourceSelector = config.SourceSelector;
            if (config.IxdevoVersionValidator != null)
            {
                this.versionValidator = config.IxdevoVersionValidator;
            }
            consumerStates = new Dictionary<SourceSet, ConsumerState>(SourceSetComparer);
            containerDetailsCache = new ContainerDetailsCache(ndcs, DocumentUrlComparer, trace);
            InitializeEventHandlers();
        }

        /// <summary>
        /// Converts the legacy service for the base class but also keeps it, so both the cache and
        /// ConsumeChildPages can issue Begin/End stat reads.
        /// </summary>
        public DcReceiver(IIxdevoService2<Document, ContainerStat<ContainerDetails>> ndcs, string path, DcReceiverConfiguration config, ILog trace)
            : base(IxdevoSvcConverter<Document, ContainerStat<ContainerDetails>>.Convert2To3(ndcs), path, trace)
        {
            UpdateSettings(config.Settings);
            sourceSelector = config.SourceSelector;
            if (config.IxdevoVersionValidator != null)
            {
                this.versionValidator = config.IxdevoVersionValidator;
            }
            consumerStates = new Dictionary<SourceSet, ConsumerState>(SourceSetComparer);
            // Only the IIxdevoService2 constructors set ndcsApm and pass the concurrency limit. This
            // enables asynchronous page reads.
            containerDetailsCache = new ContainerDetailsCache(ndcs, settings.ConsumeStatsConcurrency, DocumentUrlComparer, trace);
            this.ndcsApm = ndcs;
            InitializeEventHandlers();
        }

        /// <summary>
        /// Same as the constructor above, without the path argument for the base class.
        /// </summary>
        public DcReceiver(IIxdevoService2<Document, ContainerStat<ContainerDetails>> ndcs, DcReceiverConfiguration config, ILog trace)
            : base(IxdevoSvcConverter<Document, ContainerStat<ContainerDetails>>.Convert2To3(ndcs), trace)
        {
            UpdateSettings(config.Settings);
            sourceSelector = config.SourceSelector;
            if (config.IxdevoVersionValidator != null)
            {
                this.versionValidator = config.IxdevoVersionValidator;
            }
            consumerStates = new Dictionary<SourceSet, ConsumerState>(SourceSetComparer);
            containerDetailsCache = new ContainerDetailsCache(ndcs, settings.ConsumeStatsConcurrency, DocumentUrlComparer, trace);
            this.ndcsApm = ndcs;
            InitializeEventHandlers();
        }
        #endregion

        /// <summary>
        /// Every event raised at Error severity is recorded against its instance and database;
        /// other severities reach only external subscribers.
        /// </summary>
        private void InitializeEventHandlers()
        {
            this.DcReceiveErrorEvent += (sender, instanceName, dbName, severity, ex) =>
            {
                if (severity == SeverityLevel.Error) AddError(new ErrorTarget(instanceName, dbName), ex);
            };
        }

        /// <summary>
        /// Exposes the concrete settings to the base class, so intervals and batch sizes read
        /// through Settings follow the last UpdateSettings call.
        /// </summary>
        protected override DcReceiverSettingsBase Settings { get { return this.settings; } }

        #region public methods
        /// <summary>
        /// Can be called at any time; an existing cache takes the new stat concurrency at once, and
        /// SetReadPageSize is re-run so the base read page size follows the new settings.
        /// </summary>
        public void UpdateSettings(DcReceiverSettings settings)
        {
            this.settings = settings;
            if (this.containerDetailsCache != null) this.containerDetailsCache.SetConcurrencyLimit(this.settings.ConsumeStatsConcurrency);
            this.SetReadPageSize();
        }
        #endregion

        /// <summary>
        /// Brings consumerStates in line with sourceSetToSources: new sets get a fresh
        /// ConsumerState, surviving sets keep their last count and read time, and sets no longer
        /// present are dropped. It must run after UpdateSourceSets has rebuilt the map.
        /// </summary>
        private void UpdateConsumerStates()
        {
            lock (this.consumerStates)
            {
                foreach (var sourceSet in this.sourceSetToSources.Keys)
                {
                    if (!this.consumerStates.ContainsKey(sourceSet))
                    {
                        this.consumerStates.Add(sourceSet, new ConsumerState());
                    }
                }

                // remove quieted sources
                foreach (var sourceSet in new List<SourceSet>(this.consumerStates.Keys))
                {
                    // Keys were copied into a list because removing from a Dictionary while
                    // enumerating it throws.
                    if (!this.sourceSetToSources.ContainsKey(sourceSet))
                    {
                        this.consumerStates.Remove(sourceSet);
                    }
                }
            }
        }

        /// <summary>
        /// Drops tracker timestamps and cached container details for source ids no longer in any
        /// source set; EnumerateSourceIds is lazy, so each call walks sourceSetToSources afresh.
        /// </summary>
        private void UpdateBufferFeeders()
        {
            this.sourceUpdateTracker.RemoveStale(EnumerateSourceIds());
            this.containerDetailsCache.PruneSources(EnumerateSourceIds());
        }

        /// <summary>
        /// Flattens the ids of every source set; an id present in two sets is yielded twice, which
        /// the HashSet-based consumers collapse.
        /// </summary>
        private IEnumerable<int> EnumerateSourceIds()
        {
            foreach (var sourceIds in this.sourceSetToSources.Values)
            {
                foreach (var sourceId in sourceIds)
                {
                    yield return sourceId;
                }
            }
        }

        /// <summary>
        /// Runs one pass and returns true when any source set stored at least one document. Source
        /// and taxonomy refresh runs only when forced or after SourceListUpdateInterval, and
        /// old-data deletion has its own interval. OperationCanceledException always propagates,
        /// while any other failure in a source set is logged and raised as an error for its
        /// instance before the next set is processed.
        /// </summary>
        protected override bool Consume()
        {
            if (this.forceSrcUpdate ||
                CheckIntervalPass(this.lastSourceUpdate, this.Settings.SourceListUpdateInterval))
            {
                trace.Info($"DcReceiver.Consume: New source update, last update = {this.lastSourceUpdate}, forced = {this.forceSrcUpdate}");
                // The refresh steps depend on order: UpdateConsumerStates and UpdateBufferFeeders
                // read the sourceSetToSources that UpdateSourceSets has just rebuilt.
                this.UpdateSourceSets(this.ndcs.ReadSources(this.ict));
                // The timestamp and flag are reset before the later steps, so if one of them
                // throws, the next pass waits for the interval instead of refreshing again at
                // once.
                this.lastSourceUpdate = DateTime.UtcNow;
                this.forceSrcUpdate = false;
                this.CheckIxdevoVersion();
                this.UpdateConsumerStates();
                this.UpdateBufferFeeders();

                trace.Info("DcReceiver.Consume: New taxonomy update");
                this.UpdateTaxonomies(this.ndcs.ReadTaxonomies(this.ict));

                trace.Info("DcReceiver.Consume: Start updating source stats");
                this.CleanUpSourceSets(this.Settings.DocumentRemoveBatchSize);
            }
            if (CheckIntervalPass(this.lastOldDataDelete, this.Settings.OldDataDeleteInterval))
            {
                trace.Info($"DcReceiver.Consume: deleting old data, last deletion = {this.lastOldDataDelete}");
                // Data older than now minus OldDataRetention is removed, in batches of
                // DocumentRemoveBatchSize.
                this.CleanUp(DateTime.UtcNow - this.Settings.OldDataRetention, this.Settings.DocumentRemoveBatchSize);
                trace.Info("DcReceiver.Consume: old data deleted.");
                this.lastOldDataDelete = DateTime.UtcNow;
            }
            #region Get Document query plan
            // Maps each source id to its taxonomy count; when several stats share an id the
            // largest count wins, so stats with 3 and 5 entries for id 7 give 7 → 5.
            var tstats = new Dictionary<int, int>();
            trace.Info("DcReceiver.Consume: Generating source stat dictionary...");
            foreach(var stat in ndcs.ReadSourceStats(ict))
            {
                ict.ThrowIfCancellationRequested();
                int count;
                if (!tstats.TryGetValue(stat.Id, out count))
                {
                    tstats[stat.Id] = stat.TaxCount.Count;
                }
                else
                {
                    tstats[stat.Id] = Math.Max(stat.TaxCount.Count, count);
                }
            }
            trace.Info("DcReceiver.Consume: entries generated.");
            var processed = false;
            trace.Info("DcReceiver.Consume: Start sourceSetToSources processing...");
            foreach (var sourceSet in this.consumerStates)
            {
                ict.ThrowIfCancellationRequested();
                try
                {
                    // The |= keeps processed true once any set returns a positive count.
                    processed |= ConsumeConsumerState(sourceSet, tstats) > 0;
                }
                catch (System.OperationCanceledException)
                {
                    throw;
                }
                catch(Exception ex)
                {
                    // If cancellation was requested meanwhile, this ends the pass instead of
                    // logging the failure as an error.
                    ict.ThrowIfCancellationRequested();
                    trace.Error($"DcReceiver.Consume: Exception has occured while processing source set: {sourceSet.Key.UrlStartPath}, message: {ex}");
                    RaiseDcReceiveErrorEvent(UrlSegmentsFrom3Url(sourceSet.Key.UrlStartPath), SeverityLevel.Error, ex);
                }
            }
            trace.Info($"DcReceiver.Consume: end sourceSetToSources processing.");
            #endregion
            return processed;
        }

        /// <summary>
        /// Reads one source set and returns the number of documents stored. It first estimates
        /// work: dc sums the tstats counts of the set's sources, and pc totals their child pages,
        /// from the cache or, when uncached or zero, by enumerating pages from the service. The
        /// ratio of the two picks the strategy, and the stored count becomes the set's last
        /// document count.
        /// </summary>
        private int ConsumeConsumerState(KeyValuePair<SourceSet, ConsumerState> consumerState, IDictionary<int, int> tstats)
        {
            // Retrieve url
            var url = consumerState.Key.UrlStartPath;
            trace.Info($"DcReceiver.ConsumeConsumerState: Start consuming {url}");

            #region skipping very first call for 0-doc url if EmptySourceReadInterval is ok
            // After a pass that stored nothing, the set is not read again until
            // EmptySourceReadInterval has passed since its last read time.
            if (consumerState.Value.LastDocumentCount == 0)
            {
                if (!CheckIntervalPass(consumerState.Value.LastReadTime, this.Settings.EmptySourceReadInterval))
                {
                    trace.Info($"DcReceiver.ConsumeConsumerState: '{url}' skipped as empty going too soon. last read time = {consumerState.Value.LastReadTime}");
                    return 0;
                }
            }
            #endregion

            #region Counting feeding buffers' capacity: dc and pc variables
            var sourceIds = this.sourceSetToSources[consumerState.Key];
            int dc = 0;
            int pc = 0;
            foreach (var sid in sourceIds)
            {
                ict.ThrowIfCancellationRequested();
                try
                {
                    // A source missing from tstats adds nothing to dc but still has its pages
                    // counted.
                    if (tstats.TryGetValue(sid, out var ccnt))
                    {
                        dc += ccnt;
                    }
                    int dcnt;
                    if (!this.containerDetailsCache.TryGetCount(sid, out dcnt))
                    {
                        dcnt = 0;
                    }
                    // A cached count of 0 and a cache miss are handled alike: all child pages are
                    // read from the service just to count them.
                    if (dcnt == 0)
                    {
                        dcnt = new List<ChildPage>(EnumerateChildPages(sid)).Count;
                    }
                    pc += dcnt;
                }
                catch (System.OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // A failing source is reported and skipped, so dc and pc may cover only some
                    // of the set's sources.
                    ict.ThrowIfCancellationRequested();
                    trace.Error($"DcReceiver.ConsumeStatBuffer: Exception has occured while processing source id: {sid}, url: {consumerState.Key.UrlStartPath}, message: {ex}");
                    RaiseDcReceiveErrorEvent(UrlSegmentsFrom3Url(consumerState.Key.UrlStartPath), SeverityLevel.Error, ex);
                }
            }

            trace.Info($"DcReceiver.ConsumeConsumerState: Total rows of tax table for '{url}' is {dc}");
            trace.Info($"DcReceiver.ConsumeConsumerState: Total child page count for '{url}' is {pc}");

            // Nothing is read, and LastDocumentCount and LastReadTime keep their earlier values.
            if (dc == 0 || pc == 0)
            {
                trace.Info($"DcReceiver.ConsumeConsumerState: '{url}'  rows/childpages are empty, skipping, and reseting stat data");
                return 0;
            }
            #endregion

            var result = 0;

            // dc divided by the read page size and by pc estimates document pages per child page.
            // With dc = 10000, page size 500 and pc = 40 the value is 0.5, so under a factor of
            // 1.0 the set is read document by document; with pc = 5 the value is 4 and the set
            // goes to per-page stat reads.
            if (((double)dc/this.settings.DocumentReadPageSize/pc) < this.settings.ConsumeStrategyFactor)
            {
                trace.Info($"DcReceiver.ConsumeConsumerState: '{url}' processing docs one by one...");
                result = ConsumeDocuments(consumerState.Key);
            }
            else
            {
                trace.Info($"DcReceiver.ConsumeConsumerState: '{url}' processing child pages in separate SQL queries...");
                result = ConsumeChildPages(consumerState.Key); 
            }

            // Saved only after a completed read; an exception above leaves the previous values in
            // place.
            consumerState.Value.LastDocumentCount = result;

            consumerState.Value.LastReadTime = DateTime.UtcNow;

            trace.Info($"DcReceiver.ConsumeConsumerState: Done consuming '{url}'. {result} documents processed");

            return result;
        }

        /// <summary>
        /// Pages through the documents of the set's single source with a bookmark until a page
        /// comes back empty, merging them per table page in a DocumentClassifier. It evicts cached
        /// details of sources whose data moved forward, stamps every document with the current
        /// time, rewrites urls from cached page names and stores the result. A set with more or
        /// fewer than one source id throws ArgumentOutOfRangeException, which Consume reports for
        /// the set.
        /// </summary>
        private int ConsumeDocuments(SourceSet consumerState)
        {
            // The last eight characters of the set's url are dropped and the rest is split into
            // instance and database, the two parts FillName requires to build page urls.
            var uparts = UrlSegments(consumerState.UrlStartPath.Substring(0, consumerState.UrlStartPath.Length - 8));
            var sourceIds = new List<int>(sourceSetToSources[consumerState]);

            if (sourceIds.Count != 1) 
            {
                throw new ArgumentOutOfRangeException("Unexpected behaviour, sidomeinIds.Count = ", sourceIds.Count, "1");
            }
            string bookmark = null;
            var classifier = new DocumentClassifier(TaxonomyComparer);
            var kill = new HashSet<int>();
            trace.Debug($"DcReceiver.ConsumeStatBuffer: Start consuming '{consumerState.UrlStartPath}'");
            int result = 0;
            while (true)
            {
                trace.Debug($"DcReceiver.ConsumeStatBuffer: page {result}, '{consumerState.UrlStartPath}'");
                ict.ThrowIfCancellationRequested();
                var docFilter = new DocumentFilter(null, sourceIds[0]);
                // ReadDocuments advances bookmark between calls; the loop ends only on an empty
                // page, so a failed read that still returns documents keeps the loop going.
                var res = ReadDocuments(docFilter, 0, ref bookmark, this.ict, out bool failed);
                if (failed)
                {
                    trace.Warn($"DcReceiver.ConsumeStatBuffer: Failed to read documents from '{consumerState.UrlStartPath}'");
                    // A failed read discards everything merged so far in this pass, so only
                    // documents read after the last failure are stored.
                    classifier.Clear();
                }
                if (res.Count == 0)
                    break;
                // result counts documents read before filtering; the method returns the stored
                // count instead.
                result += res.Count;
                var docs = new List<ClassifiedDocument<Document>>(res);
                // Keeps only documents for which FilterSources accepts the set and the document's
                // source id, then fills in taxonomy names before merging.
                res = docs.FindAll(t => this.FilterSources(consumerState, t.Doc.SourceId));
                res = new List<ClassifiedDocument<Document>>(FillTaxName(res));
                classifier.Classify2(res);
            }

            // Sources whose tracked timestamp moves forward are evicted from the cache, so the
            // following FillName lookups reload their page names from the service.
            kill.UnionWith(sourceUpdateTracker.GetSourceIdsToUpdate(classifier.GetClassifiedDocuments()));

            foreach (var killId in kill)
            {
                containerDetailsCache.RemoveSource(killId);
            }

            // ResetTimestamp with the current time runs before FillName, which keeps the timestamp
            // it is given, so every stored document carries this pass's time.
            var col = new List<ClassifiedDocument<Document>>(FillName(ResetTimestamp(classifier.GetClassifiedDocuments(), DateTime.UtcNow), uparts, DetailLevel.PageUrlName));

            trace.Info($"DcReceiver.ConsumeStatBuffer: Processing {col.Count} HARDWORK documents on '{consumerState.UrlStartPath}'");

            return StoreDocument(col, consumerState);
        }

        /// <summary>
        /// Lazily rewrites each document's url from the cached page name of its TablePageId and, at
        /// the detail levels, also attaches cached id and name details. As an iterator, its
        /// argument check and every cache lookup run only while the caller enumerates. Any failure
        /// for one document, an unknown level included, is logged as a warning and that document is
        /// yielded unchanged.
        /// </summary>
        private IEnumerable<ClassifiedDocument<Document>> FillName(
            IEnumerable<ClassifiedDocument<Document>> ccds, 
            string[] ndcuri, 
            DetailLevel range
            )
        {
            // ndcuri must hold the instance and database parts; MakePageUrl places the page name
            // after them.
            if (ndcuri.Length != 2)
            {
                throw new ArgumentOutOfRangeException(EncodedStrings.Decode(1630806338), ndcuri.Length, "2");
            }
            foreach (var node in ccds)
            {
                var result = node;
                try 
                {
                    switch (range)
                    {
                        case DetailLevel.PageUrlName:
                        {
                            string nodeName;
                            // A cache miss reloads all page names of the source from the service
                            // while holding the cache lock.
                            if (containerDetailsCache.TryGetDetails(node.Doc.SourceId, node.Doc.TablePageId, out nodeName, ict))
                            {
                                // PageUrlName keeps source and page id but drops both id and name
                                // info; only the url is rebuilt.
                                result = new ClassifiedDocument<Document>(
                                    new Document(
                                        node.Doc.SourceId,
                                        MakePageUrl(nodeName),
                                        node.Doc.TablePageId,
                                        null, null
                                    ),
                                    node.TaxList, node.TimeStamp
                                );
                            }
                        }
                        break;
                        case DetailLevel.DetailsWithNames:
                        case DetailLevel.DetailsWithIds:
                        {
                            ContainerDetails entry;
                            // The two lookups are independent: details found without a name keep
                            // the old url, and a name found without details gives null id and name
                            // info.
                            if (!containerDetailsCache.TryGetDetails(node.Doc.SourceId, node.Doc.TablePageId, out entry, ict))
                                entry = null;
                            string url;
                            if (!containerDetailsCache.TryGetDetails(node.Doc.SourceId, node.Doc.TablePageId, out url, ict))
                                url = null;
                            // With neither found, break leaves the switch and the original
                            // document is yielded.
                            if (entry == null && url == null)
                            {
                                break;
                            }
                            // DetailsWithNames leaves id info null even when details exist; only
                            // DetailsWithIds passes entry on as DocumentIdInfo.
                            result = new ClassifiedDocument<Document>(
                                new Document(
                                    node.Doc.SourceId,
                                    url != null ? MakePageUrl(url) : node.Doc.Url,
                                    node.Doc.TablePageId,
                                    (DocumentIdInfo)(range == DetailLevel.DetailsWithIds ? entry : null),
                                    (DocumentNameInfo)entry
                                ),
                                node.TaxList, node.TimeStamp
                            );
                        }
                        break;
                        default: 
                            // Thrown inside the try, so it is caught below and the document passes
                            // through unchanged.
                            throw new ArgumentOutOfRangeException("Unexpected enumerator state.", range, null);
                    }
                }
                catch(Exception e) 
                {
                    trace.Warn($"DcReceiver.ConsumeSqlTaxTable: exception occured in url '{node.Doc.Url}': {e}");
                }
                yield return result;
            }

            // Local function closing over ndcuri, so every page url shares the instance and
            // database of the set.
            string MakePageUrl(string name)
            {
                return Make3Url(ndcuri[0], ndcuri[1], name);
            }
        }

        // consumes a url by reading child pages and processing each separately
        private int ConsumeChildPages(SourceSet consumerState)
        {
            // Documents are gathered across all sources of the set and stored together once every
            // source has been read.
            var documents = new List<ClassifiedDocument<Document>>();
            trace.Debug(EncodedStrings.Decode(1630807927) + consumerState.UrlStartPath + EncodedStrings.Decode(1630806547));
            foreach (var sourceId in sourceSetToSources[consumerState])
            {
                var pages = EnumerateChildPages(sourceId);
                // Each completed page stat also updates the cache entry for that page by id and
                // table name, which later FillName lookups can use without a service read. Only
                // taxonomies with a positive count are kept, and a page with none yields no
                // document.
                var reader = new DocumentPageReader(ndcsApm, ndcs, trace, this, consumerState.UrlStartPath, (stat, page) =>
                {
                    // GetTableName throws when page.Name has no table part; the reader catches
                    // that and reports the page as failed, so no document is made for it.
                    containerDetailsCache.AddDetails(sourceId, GetTableName(page.Name), page.Id, stat.Details);
                    var taxonomies = new List<Taxonomy>();
                    foreach (var taxCount in stat.TaxCount)
                    {
                        if (taxCount.Count <= 0) continue;
                        taxonomies.Add(new Taxonomy(null, taxCount.TaxonomyId));
                    }
                    if (taxonomies.Count > 0)
                    {
                        var doc = new Document(sourceId, page.Name, page.Id, (DocumentIdInfo)stat.Details, (DocumentNameInfo)stat.Details);
                        // Every document from this path gets the current time and carries both id
                        // and name info taken from the stat details.
                        documents.Add(new ClassifiedDocument<Document>(doc, taxonomies, DateTime.UtcNow));
                    }
                });
                reader.SetConcurrency(settings.ConsumeStatsConcurrency);
                // The asynchronous path needs the legacy service interface, which is set only by
                // the IIxdevoService2 constructors. Otherwise pages are read one at a time, whatever
                // the concurrency setting.
                if (reader.GetConcurrency() > 1 && ndcsApm != null)
                {
                    // Begin calls pass no callback and completions are handled inside
                    // ReadPagesAsync's polling loop on this thread, so the callback above never
                    // runs concurrently and the shared list needs no lock.
                    reader.ReadPagesAsync(pages, ict);
                }
                else
                {
                    reader.ReadPagesSync(pages, ict);
                }
            }
            // Taxonomy names are filled once for all pages of the set, just before storing.
            documents = new List<ClassifiedDocument<Document>>(FillTaxName(documents));
            trace.Info(string.Format(EncodedStrings.Decode(1630808203), consumerState.UrlStartPath, documents.Count));
            return StoreDocument(documents, consumerState);
        }

        /// <summary>
        /// Writes documents in batches of DocumentStoreBatchSize, each through the
        /// ClassificationsUpdater inside its own group operation committed before the next batch
        /// starts, and returns the total Update reported. After all document batches, the updater's
        /// unclassified ids are written in batches the same way. dstor must be a CommonDbOperator,
        /// or the cast throws.
        /// </summary>
        private int StoreDocument(IEnumerable<ClassifiedDocument<Document>> documents, SourceSet sourceSet)
        {
            var storedCount = 0;
            var storer = new ClassificationsUpdater(this, sourceSet);
            var varurl = sourceSet.UrlStartPath;
            trace.Debug(EncodedStrings.Decode(1630808285) + varurl + EncodedStrings.Decode(1630806547));
            ApplyToRange(documents, this.Settings.DocumentStoreBatchSize, (taxonomies) =>
            {
                using (var trns = ((CommonDbOperator)dstor).BeginGroupOperation(false))
                {
                    storedCount += storer.Update(taxonomies).Count;
                    // A throw from Update skips Commit and the using block disposes the operation;
                    // batches committed earlier remain stored.
                    trns.Commit();
                }
                trace.Debug(string.Concat("DcReceiver.ConsumeSqlTaxTable: finished processing a range on '", varurl, "', range size = ", string.Format("{0}", this.Settings.DocumentStoreBatchSize)));
            });
            // Runs only after every Update batch, over what the same updater then reports as
            // unclassified.
            ApplyToRange(storer.EnumerateUnclassified(), this.Settings.DocumentStoreBatchSize, (ids) =>
            {
                using (var trns = ((CommonDbOperator)dstor).BeginGroupOperation(false))
                {
                    storer.UpdateUnclassified(ids);
                    trns.Commit();
                }
                trace.Debug(string.Concat("DcReceiver.ConsumeSqlTaxTable: finished processing a range on '", varurl, "', range size = ", string.Format("{0}", this.Settings.DocumentStoreBatchSize)));
            });
            trace.Debug(EncodedStrings.Decode(1630808290) + varurl + EncodedStrings.Decode(1630806547));
            return storedCount;
        }

        /// <summary>
        /// Lazily yields the child pages of a source, calling ReadChildPages again with the
        /// advanced bookmark until a call yields none. Each enumeration starts over from a null
        /// bookmark, so counting pages reads them all from the service. Cancellation is checked
        /// after the caller has taken each page.
        /// </summary>
        private static IEnumerable<ChildPage> EnumerateChildPages(IIxdevoService3<Document, ContainerStat<ContainerDetails>> ndcs, int sourceId, ICancellationToken ict)
        {
            string bookmark = null;
            int count;
            do
            {
                count = 0;
                foreach (var page in ndcs.ReadChildPages(sourceId, ref bookmark, ict))
                {
                    yield return page;
                    ict.ThrowIfCancellationRequested();
                    ++count;
                }
            }
            while (count > 0);
        }

        private IEnumerable<ChildPage> EnumerateChildPages(int sourceId)
        {
            // Instance overload bound to this receiver's service and cancellation token.
            return EnumerateChildPages(this.ndcs, sourceId, this.ict);
        }

        #region url makers
        /// <summary>
        /// Returns the instance part of a url; a url without the prefix makes the parsers return no
        /// parts and throws ArgumentException here.
        /// </summary>
        private static string UrlSegmentsFrom3Url(string url3)
        {
            var uparts = DatapageUrlParser(url3);

            if (uparts.Length < 1)
            {
                throw new ArgumentException(url3);
            }
            return uparts[0];
        }

        /// <summary>
        /// Returns the database part; the url must hold at least the instance separator.
        /// </summary>
        private static string UrlDatabaseSegmentFrom3Url(string url3)
        {
            var uparts = DatapageUrlParser(url3);

            if (uparts.Length < 2)
            {
                throw new ArgumentException(url3);
            }
            return uparts[1];
        }

        /// <summary>
        /// Returns the part after the database separator; a url without that separator parses to
        /// two parts and throws here.
        /// </summary>
        private static string GetTableName(string url3)
        {
            var uparts = DatapageUrlParser(url3);

            if (uparts.Length < 3)
            {
                throw new ArgumentException(url3);
            }
            return uparts[2];
        }

        /// <summary>
        /// Returns one element, the text from seven characters past the start, only when the prefix
        /// is found at index 0; a url where it is absent or appears later gives an empty array.
        /// </summary>
        private static string[] SourceUriParser(string url)
        {
            var result = new string[1];
            var index = url.IndexOf(EncodedStrings.Decode(1630808117));
            if (index != 0)
            {
                return new string[0];
            }
            result[0] = url.Substring(index + 7);
            return result;
        }

        /// <summary>
        /// Splits the text after the prefix at the first instance separator, skipping eleven
        /// characters after it. The length signals the outcome: empty without the prefix, one
        /// element without the separator, two on success.
        /// </summary>
        private static string[] UrlSegments(string url)
        {
            var result = new string[2];
            var segments = SourceUriParser(url);

            if (segments.Length < 1)
            {
                return segments;
            }
            var split = segments[0].IndexOf(EncodedStrings.Decode(1630808099));
            if (split == -1)
            {
                return segments;
            }
            result[0] = segments[0].Substring(0, split);
            result[1] = segments[0].Substring(split + 11);
            return result;
        }

        /// <summary>
        /// Splits the second part again at the first database separator, skipping eight characters
        /// after it; on failure the shorter array from UrlSegments is returned unchanged, so
        /// callers check the length.
        /// </summary>
        private static string[] DatapageUrlParser(string url)
        {
            var result = new string[3];
            var segments = UrlSegments(url);
            if (segments.Length < 2)
            {
                return segments;
            }
            var split = segments[1].IndexOf(EncodedStrings.Decode(1630808149));
            if (split == -1)
            {
                return segments;
            }
            result[0] = segments[0];
            result[1] = segments[1].Substring(0, split);
            result[2] = segments[1].Substring(split + 8);
            return result;
        }

        /// <summary>
        /// Splits the third part at the first occurrence of a further marker, skipping one
        /// character, to give four parts; a url that reaches three parts but lacks the marker
        /// throws ArgumentException, while shorter results are returned as they are.
        /// </summary>
        private static string[] UrlQueryParser(string url)
        {
            var result = new string[4];
            var uparts = DatapageUrlParser(url);
            if (uparts.Length < 3)
            {
                return uparts;
            }
            var split = uparts[2].IndexOf(EncodedStrings.Decode(1630808132));
            if (split == -1)
            {
                throw new ArgumentException(url);
            }
            result[0] = uparts[0];
            result[1] = uparts[1];
            result[2] = uparts[2].Substring(0, split);
            result[3] = uparts[2].Substring(split + 1);
            return result;
        }

        /// <summary>
        /// Returns instance, database and the two names UrlChoose extracts from the third part;
        /// shorter parse results are returned as they are, and a missing name throws.
        /// </summary>
        private static string[] UrlNameParser(string url)
        {
            var result = new string[4];
            var prm = DatapageUrlParser(url);

            if (prm.Length < 3)
            {
                return prm;
            }
            var names = UrlChoose(prm[2]);
            if (names[0] == null || names[1] == null)
            {
                throw new ArgumentException(url);
            }
            result[0] = prm[0];
            result[1] = prm[1];
            result[2] = names[0];
            result[3] = names[1];
            return result;
        }

        /// <summary>
        /// Rewrites two markers before matching: the first gains the hex of '%' ("25") after it,
        /// the second is replaced by the first plus the hex of ']' ("5D"). Both named groups of the
        /// match are then URL-decoded, which turns %XX escapes into characters and '+' into a
        /// space.
        /// </summary>
        private static string[] UrlChoose(string url)
        {
            var result = new string[2];
            var query = url.Replace(EncodedStrings.Decode(1630808188), EncodedStrings.Decode(1630808188) + GetUrlSanitizedAscii('%'))
                .Replace(EncodedStrings.Decode(1630808180), EncodedStrings.Decode(1630808188) + GetUrlSanitizedAscii(']'));
            var match = UrlSegmentsRegex.Match(query);
            result[0] = match.Groups[EncodedStrings.Decode(1630808173)].Value;
            if (result[0] != null) result[0] = WebUtility.UrlDecode(result[0]);
            result[1] = match.Groups[EncodedStrings.Decode(1630808474)].Value;
            if (result[1] != null) result[1] = WebUtility.UrlDecode(result[1]);
            return result;
        }
        #endregion

        #region url join helpers

        /// <summary>
        /// Builds a url from a query's four names through the four-part overload.
        /// </summary>
        private static string Make3Url(VelleNoSqlDocumentQuery u)
        {
            var psegments = new string[4];
            psegments[0] = u.Instance;
            psegments[1] = u.Database;
            psegments[2] = u.Schema;
            psegments[3] = u.Table;
            return Make3Url(psegments);
        }

        /// <summary>
        /// Turns four names into a url: instance and database become the first two parts, while
        /// schema and table, each passed through JoinTableChunks, are wrapped in fixed pieces to
        /// form the third part. Any other count throws ArgumentOutOfRangeException.
        /// </summary>
        private static string Make3Url(params string[] urlChunks)
        {
            if (urlChunks.Length != 4)
            {
                throw new ArgumentOutOfRangeException(EncodedStrings.Decode(1630808470), urlChunks.Length, (string)null);
            }
            return Make3Url(urlChunks[0], urlChunks[1], EncodedStrings.Decode(1630808451) + JoinTableChunks(urlChunks[2]) + EncodedStrings.Decode(1630808507) + JoinTableChunks(urlChunks[3]) + EncodedStrings.Decode(1630808501));
        }

        /// <summary>
        /// Concatenates prefix, s1, instance separator, s2, database separator and s3; the parsers
        /// undo this by splitting at the first occurrence of each separator, so a separator inside
        /// s1 or s2 would shift the split.
        /// </summary>
        private static string Make3Url(string s1, string s2, string s3)
        {
            var urlParts = new string[6];
            urlParts[0] = EncodedStrings.Decode(1630808117);
            urlParts[1] = s1;
            urlParts[2] = EncodedStrings.Decode(1630808099);
            urlParts[3] = s2;
            urlParts[4] = EncodedStrings.Decode(1630808149);
            urlParts[5] = s3;
            var urlStartPath = string.Concat(urlParts);
            return urlStartPath;
        }
        
        /// <summary>
        /// Replaces every occurrence of one fixed string in a schema or table name with another
        /// before the name goes into the third part.
        /// </summary>
        private static string JoinTableChunks(string chunk)
        {
            // sanitize table name for url format
            var result = chunk.Replace(EncodedStrings.Decode(1630808501), EncodedStrings.Decode(1630808180));
            return result;
        }

        /// <summary>
        /// Document and query adapters share this builder, so a document and a query naming the
        /// same instance, database, schema and table give the same url.
        /// </summary>
        private static string MakeDocumentUrl(VelleNoSqlDocumentQuery u)
        {
            var psegments = new string[4];
            psegments[0] = u.Instance;
            psegments[1] = u.Database;
            psegments[2] = u.Schema;
            psegments[3] = u.Table;
            return MakeDocumentUrl(psegments);
        }

        /// <summary>
        /// Sanitizes all four names, uppercases the instance after sanitizing, and formats them
        /// with the same format string GetUniqueId uses for ids.
        /// </summary>
        private static string MakeDocumentUrl(string[] urlChunks)
        {
            if (urlChunks.Length != 4)
            {
                throw new ArgumentOutOfRangeException(EncodedStrings.Decode(1630808470), urlChunks.Length, (string)null);
            }
            return string.Format(EncodedStrings.Decode(1630808493),
                NormalizeInstanceName(GetUrlSanitizedAscii(urlChunks[0])),
                GetUrlSanitizedAscii(urlChunks[1]),
                GetUrlSanitizedAscii(urlChunks[2]),
                GetUrlSanitizedAscii(urlChunks[3]));
        }
        #endregion

        #region uri join helpers
        /// <summary>
        /// By default '/' is the only character replaced, becoming "2F".
        /// </summary>
        private static string GetUrlSanitizedAscii(string unsanitary)
        {
            return GetUrlSanitizedAscii(unsanitary, new[] { '/' });
        }
        /// <summary>
        /// First appends "25" after every occurrence of one marker string, then replaces each
        /// character in exceptInclude with its uppercase hex.
        /// </summary>
        private static string GetUrlSanitizedAscii(string unsanitary, char[] exceptInclude)
        {
            var m = unsanitary.Replace(EncodedStrings.Decode(1630808188), EncodedStrings.Decode(1630808188) + GetUrlSanitizedAscii('%'));
            foreach (var c in exceptInclude)
            {
                m = m.Replace(c.ToString(), GetUrlSanitizedAscii(c));
            }
            return m;
        }
        /// <summary>
        /// Uppercase hex of the character's UTF-8 bytes: '%' gives "25", ']' gives "5D", and a
        /// two-byte character such as 'é' gives "C3A9".
        /// </summary>
        private static string GetUrlSanitizedAscii(char sanitary)
        {
            return new SoapHexBinary(Encoding.UTF8.GetBytes(sanitary.ToString())).ToString().ToUpperInvariant();
        }
        #endregion

        #region key makers

        /// <summary>
        /// The instance is parsed from Url before UniqueId is checked, so a url without the prefix
        /// throws even when UniqueId is null.
        /// </summary>
        private static string GetUniqueId(Document doc)
        {
            return GetUniqueId(UrlSegmentsFrom3Url(doc.Url), doc.UniqueId);
        }
        private static string GetUniqueId(string sourceName, DocumentIdInfo id)
        {
            // A document with no UniqueId has no id.
            if (id == null) return null;
            return GetUniqueId(sourceName, new[] { id.DatabaseId, id.SchemaId, id.TableId });
        }
        private static string GetUniqueId(string sourceName, int[] id)
        {
            // Ids must come as exactly three numbers: database, schema and table.
            if (id.Length != 3) throw new ArgumentException(null, EncodedStrings.Decode(1630808470));
            // The instance is uppercased, so "Prod01" with ids 5, 1, 42 gives the same id as
            // "PROD01" with those ids.
            return string.Format(EncodedStrings.Decode(1630808493), NormalizeInstanceName(sourceName), id[0], id[1], id[2]);
        }
        private static string NormalizeInstanceName(string name)
        {
            return name.ToUpperInvariant();
        }

        private static string GetUniqueId(VelleNoSqlDocumentQuery doc)
        {
            // Any missing numeric id gives a null id, as for RefreshDocumentQuery.
            if (!doc.DatabaseId.HasValue || !doc.SchemaId.HasValue || !doc.TableId.HasValue) return null;
            return GetUniqueId(doc.Instance, new[] { doc.DatabaseId.Value, doc.SchemaId.Value, doc.TableId.Value });
        }
        #endregion
        
        #region indexer + properties
        /// <summary>
        /// The time window a query covers; RefreshDocumentQuery returns zero.
        /// </summary>
        protected override TimeSpan GetDocumentQueryTimeRange(VelleNoSqlDocumentQuery dq)
        {
            return dq.TimeStampRange;
        }

        /// <summary>
        /// The common error target names neither instance nor database.
        /// </summary>
        protected override ErrorTarget MakeCommonTarget()
        {
            return new ErrorTarget(null, null);
        }

        /// <summary>
        /// Always one refresh query, built anew on each call.
        /// </summary>
        protected override IEnumerable<VelleNoSqlDocumentQuery> GetRefreshQueries()
        {
            return new VelleNoSqlDocumentQuery[] { new RefreshDocumentQuery() };
        }
        #endregion

        #region private classes
        /// <summary>
        /// Remembers the latest document timestamp per source id across passes.
        /// GetSourceIdsToUpdate reports a source only when a document moves its stored timestamp
        /// forward and the source was known before this call; a source first seen in the call is
        /// recorded but not reported, even if a later document in that call is newer.
        /// </summary>
        private sealed class SourceUpdateTracker
        {
            /// <summary>
            /// Source id to latest document timestamp; trimmed by RemoveStale when sources leave
            /// every set.
            /// </summary>
            Dictionary<int, DateTime> _idTomds = new Dictionary<int, DateTime>();

            public ICollection<int> GetSourceIdsToUpdate(IEnumerable<ClassifiedDocument<Document>> e)
            {
                var result = new HashSet<int>();
                var recent = new HashSet<int>();
                foreach ( var doc in e )
                {
                    DateTime dt;
                    bool isUncertain = false;
                    // A known source stored at t: a document at t+5s updates it and reports the
                    // source, while one at t or earlier changes nothing.
                    if (_idTomds.TryGetValue(doc.Doc.SourceId, out dt))
                    {
                        if(dt < doc.TimeStamp)
                        {
                            _idTomds[doc.Doc.SourceId] = doc.TimeStamp;
                            isUncertain = !recent.Contains(doc.Doc.SourceId);
                        }
                    }
                    else
                    {
                        _idTomds[doc.Doc.SourceId] = doc.TimeStamp;
                        recent.Add(doc.Doc.SourceId);
                    }
                    if(isUncertain && !result.Contains(doc.Doc.SourceId))
                    {
                        result.Add(doc.Doc.SourceId);
                    }
                }
                return result;
            }

            /// <summary>
            /// Null when the source has no recorded timestamp.
            /// </summary>
            public DateTime? TryGetLastUpdate(int sourceId)
            {
                if (_idTomds.TryGetValue(sourceId, out var check))
                {
                    return check;
                }
                
                return null;
            }
            /// <summary>
            /// Keeps only ids present in hs; keys are copied first because entries are removed
            /// while iterating.
            /// </summary>
            public void RemoveStale(IEnumerable<int> hs)
            {
                HashSet<int> converter = new HashSet<int>(hs);
                foreach(var id in new List<int>(_idTomds.Keys))
                {
                    if (converter.Contains(id)) continue;
                    _idTomds.Remove(id);
                }
            }
        }

        /// <summary>
        /// Merges documents by TablePageId alone, collecting the union of their taxonomies and the
        /// latest timestamp. The key kept for a page is the first Document seen, since assigning
        /// through the indexer on an existing key replaces only the value.
        /// </summary>
        private sealed class DocumentClassifier
        {
            private static TablePageIdComparer pageIdComparer = new TablePageIdComparer();
            private readonly IEqualityComparer<Taxonomy> taxonomyComparer;
            /// <summary>
            /// Each value pairs the merged taxonomy set with the stored timestamp.
            /// </summary>
            private Dictionary<Document, KeyValuePair<HashSet<Taxonomy>, DateTime>> documents = new Dictionary<Document, KeyValuePair<HashSet<Taxonomy>, DateTime>>(pageIdComparer);

            public DocumentClassifier(IEqualityComparer<Taxonomy> taxonomyComparer)
            {
                this.taxonomyComparer = taxonomyComparer;
            }

            /// <summary>
            /// Returns the documents that were new, whose taxonomy set grew, or whose timestamp
            /// moved forward by more than one second.
            /// </summary>
            public ICollection<Document> Classify2(IEnumerable<ClassifiedDocument<Document>> docs)
            {
                var changedDocs = new HashSet<Document>(pageIdComparer);
                foreach (var doc in docs)
                {
                    var changed = false;
                    KeyValuePair<HashSet<Taxonomy>, DateTime> entry;
                    if (documents.TryGetValue(doc.Doc, out entry))
                    {
                        var count = entry.Key.Count;
                        entry.Key.UnionWith(doc.TaxList);
                        changed |= entry.Key.Count != count;
                        // Stored at t, a copy at t+0.8s leaves the time alone while one at t+2s
                        // replaces it; an older copy never does.
                        if ((doc.TimeStamp - entry.Value).TotalSeconds > 1)
                        {
                            documents[doc.Doc] = new KeyValuePair<HashSet<Taxonomy>, DateTime>(entry.Key, doc.TimeStamp);
                            changed = true;
                        }
                    }
                    else
                    {
                        // New sets use the receiver's taxonomy comparer, so duplicates collapse by
                        // its rules.
                        var col = new HashSet<Taxonomy>(taxonomyComparer);
                        col.UnionWith(doc.TaxList);
                        documents[doc.Doc] = new KeyValuePair<HashSet<Taxonomy>, DateTime>(col, doc.TimeStamp);
                        changed = true;
                    }
                    if (changed)
                    {
                        changedDocs.Add(doc.Doc);
                    }
                }
                return changedDocs;
            }

            /// <summary>
            /// Lazy over the current dictionary; ConsumeDocuments enumerates it twice, once for the
            /// tracker and once for storing.
            /// </summary>
            public IEnumerable<ClassifiedDocument<Document>> GetClassifiedDocuments()
            {
                foreach (var kvp in documents)
                {
                    yield return new ClassifiedDocument<Document>(kvp.Key, kvp.Value.Key, kvp.Value.Value);
                }
            }

            public int Count()
            {
                return documents.Count;
            }

            public void Clear()
            {
                documents.Clear();
            }

            /// <summary>
            /// Compares only TablePageId; Url, SourceId and every other field are ignored, so equal
            /// page ids from two sources would merge.
            /// </summary>
            internal sealed class TablePageIdComparer : IEqualityComparer<Document>
            {
                public bool Equals(Document x, Document y)
                {
                    return x.TablePageId == y.TablePageId;
                }

                public int GetHashCode(Document obj)
                {
                    return obj.TablePageId.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Reads container stats for a sequence of child pages and reports each page through the
        /// three hooks. Reads go either one after another through IIxdevoService3 or as concurrent
        /// Begin/End calls on the legacy service. Failures are reported per page and reading
        /// continues, while cancellation ends the read.
        /// </summary>
        private abstract class ChildPageReaderBase
        {
            protected readonly IIxdevoService2<Document, ContainerStat<ContainerDetails>> legacyIxdevoService;
            protected readonly IIxdevoService3<Document, ContainerStat<ContainerDetails>> ixdevoService;
            protected readonly ILog logger;
            /// <summary>
            /// Starts at 1; only ReadPagesAsync uses it, as the cap on reads in flight.
            /// </summary>
            private int concurrency = 1;

            protected abstract void OnPageStarted(ChildPage page);
            protected abstract void OnPageFailed(ChildPage page, Exception ex);
            protected abstract void OnPageCompleted(ContainerStat<ContainerDetails> stat, ChildPage page);

            public ChildPageReaderBase(IIxdevoService2<Document, ContainerStat<ContainerDetails>> legacyIxdevoService, IIxdevoService3<Document, ContainerStat<ContainerDetails>> ixdevoService, ILog logger)
            {
                this.legacyIxdevoService = legacyIxdevoService;
                this.ixdevoService = ixdevoService;
                this.logger = logger;
            }

            public int GetConcurrency()
            {
                return this.concurrency;
            }

            public void SetConcurrency(int value)
            {
                this.concurrency = value;
            }

            /// <summary>
            /// Pages are read in order; a failure other than cancellation goes to OnPageFailed,
            /// including an exception thrown by OnPageCompleted itself.
            /// </summary>
            public void ReadPagesSync(IEnumerable<ChildPage> pages, ICancellationToken ict)
            {
                foreach (var page in pages)
                {
                    OnPageStarted(page);
                    try
                    {
                        var stat = ixdevoService.ReadContainerStats(page.Id, ict);
                        OnPageCompleted(stat, page);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // If cancellation was requested, the failure is treated as cancellation
                        // and not reported.
                        ict.ThrowIfCancellationRequested();
                        OnPageFailed(page, ex);
                    }
                }
            }

            /// <summary>
            /// Polls instead of using callbacks: each pass collects finished reads, starts new ones
            /// until the in-flight count reaches the concurrency, then waits up to 100 ms on the
            /// token's wait handle. With concurrency 3 and 5 pages, the first pass starts 3 and
            /// later passes start the other 2 as slots free up; a finished read is noticed only on
            /// the following pass.
            /// </summary>
            public void ReadPagesAsync(IEnumerable<ChildPage> pages, ICancellationToken ict)
            {
                var queue = new Queue<ChildPage>(pages);
                var pending = new Dictionary<IAsyncResult, ChildPage>();
                while (true)
                {
                    // On cancellation no new reads start and in-flight reads are aborted; the
                    // exception is thrown only after every pending read has completed and been
                    // removed.
                    if (ict.IsCancellationRequested && pending.Count == 0)
                    {
                        ict.ThrowIfCancellationRequested();
                    }
                    if (queue.Count + pending.Count == 0)
                    {
                        break;
                    }
                    // Iterates a copy because completed entries are removed from pending inside
                    // the loop.
                    foreach (var request in new Dictionary<IAsyncResult, ChildPage>(pending))
                    {
                        if (ict.IsCancellationRequested)
                        {
                            legacyIxdevoService.Abort(request.Key);
                        }
                        if (request.Key.IsCompleted)
                        {
                            try
                            {
                                var stat = legacyIxdevoService.EndReadContainerStats(request.Key);
                                OnPageCompleted(stat, request.Value);
                            }
                            catch (Exception ex)
                            {
                                // Failures after cancellation, such as those of aborted reads, are
                                // dropped without OnPageFailed.
                                if (!ict.IsCancellationRequested)
                                {
                                    OnPageFailed(request.Value, ex);
                                }
                            }
                            finally
                            {
                                // Removed in finally, so a throwing End call or OnPageCompleted
                                // still frees the slot.
                                pending.Remove(request.Key);
                            }
                        }
                    }
                    while (!ict.IsCancellationRequested && queue.Count > 0 && pending.Count < GetConcurrency())
                    {
                        var page = queue.Dequeue();
                        OnPageStarted(page);
                        pending.Add(legacyIxdevoService.BeginReadContainerStats(page.Id, null, null), page);
                    }
                    ict.WaitHandle.WaitOne(100);
                }
            }
        }

        /// <summary>
        /// Caches, per source id, page names by page id and container details by table name, filled
        /// by AddDetails as pages are read or by reloading a whole source on a lookup miss. All
        /// members except the concurrency accessors take opLocker, and lookups hold it through the
        /// reload, so other callers wait while a source is read from the service.
        /// </summary>
        private sealed class ContainerDetailsCache
        {
            private readonly IIxdevoService3<Document, ContainerStat<ContainerDetails>> _N3;
            private readonly ILog _tracer;
            private readonly IEqualityComparer<string> _urlComparer;
            /// <summary>
            /// Null when built from an IIxdevoService3; reloads are then synchronous.
            /// </summary>
            private readonly IIxdevoService2<Document, ContainerStat<ContainerDetails>> _N2;
            Dictionary<int, SourceContainerCache> _cache = new Dictionary<int, SourceContainerCache>();
            /// <summary>
            /// Sources looked up at least once; it grows on every miss and is read only by
            /// ContainsSource.
            /// </summary>
            HashSet<int> _known = new HashSet<int>();
            private readonly object opLocker = new object();
            int _readConcurrency = 1;

            public ContainerDetailsCache(IIxdevoService3<Document, ContainerStat<ContainerDetails>> ixdevoService, IEqualityComparer<string> urlComparer, ILog tracer)
            {
                this._N3 = ixdevoService;
                this._urlComparer = urlComparer;
                this._tracer = tracer;
            }

            public ContainerDetailsCache(IIxdevoService2<Document, ContainerStat<ContainerDetails>> ixdevoService, int readConcurrency, IEqualityComparer<string> urlComparer, ILog tracer)
            {
                this._N3 = IxdevoSvcConverter<Document, ContainerStat<ContainerDetails>>.Convert2To3(ixdevoService);
                this._N2 = ixdevoService;
                this.SetConcurrencyLimit(readConcurrency);
                this._urlComparer = urlComparer;
                this._tracer = tracer;
            }

            public bool ContainsSource(int sourceid)
            {
                lock(opLocker) { return this._known.Contains(sourceid); }
            }

            /// <summary>
            /// Adds to the source's existing cache rather than replacing it, so pages read in
            /// ConsumeChildPages extend what a reload stored.
            /// </summary>
            public void AddDetails(int sourceid, string name, int id, ContainerDetails data)
            {
                lock(this.opLocker)
                {
                    SourceContainerCache sourceBuffer;
                    if (!this._cache.TryGetValue(sourceid, out sourceBuffer))
                    {
                        sourceBuffer = new SourceContainerCache(this._urlComparer);
                        this._cache.Add(sourceid, sourceBuffer);
                    }

                    sourceBuffer.Add(id, name, data);
                }
            }

            /// <summary>
            /// Looks up details by table name. On a miss the whole source is reloaded with stats
            /// for every page; the result replaces the cached source only when it holds at least
            /// one page, and the lookup is tried again, so an empty reload keeps what was cached
            /// before.
            /// </summary>
            public bool TryGetDetails(int sourceid, string childName, out ContainerDetails data, ICancellationToken ict)
            {
                lock(this.opLocker)
                {
                    SourceContainerCache result;
                    ContainerDetails details;
                    if (this._cache.TryGetValue(sourceid, out result) && result.TryGetDetailsByName(childName, out details))
                    {
                        data = details;
                        return true;
                    }
                    
                    result = new SourceContainerCache(this._urlComparer);
                    foreach(var child in ReadChildDetails(sourceid, ict))
                    {
                        // Entries are keyed by table names parsed from page names; a page name
                        // without a table part throws out of this method.
                        result.Add(child.Key, GetTableName(child.Value.Key), child.Value.Value);
                    }

                    if (result.GetCount() != 0) 
                    {
                        this._cache[sourceid] = result; 
                    }
                    this._known.UnionWith(new[] {sourceid});

                    if (this._cache.TryGetValue(sourceid, out result) && result.TryGetDetailsByName(childName, out details))
                    {
                        data = details;
                        return true;
                    }
                    
                    data = null;
                    return false;
                }
            }

            /// <summary>
            /// Same reload-on-miss rule, resolving the page id to its table name first and then the
            /// details by that name.
            /// </summary>
            public bool TryGetDetails(int sourceid, int childId, out ContainerDetails data, ICancellationToken ict)
            {
                lock(this.opLocker)
                {
                    SourceContainerCache result;
                    ContainerDetails details;
                    if (this._cache.TryGetValue(sourceid, out result) && result.TryGetDetailsById(childId, out details))
                    {
                        data = details;
                        return true;
                    }

                    result = new SourceContainerCache(this._urlComparer);
                    foreach(var child in ReadChildDetails(sourceid, ict))
                    {
                        result.Add(child.Key, GetTableName(child.Value.Key), child.Value.Value);
                    }

                    if (result.GetCount() != 0) 
                    {
                        this._cache[sourceid] = result; 
                    }
                    this._known.UnionWith(new[] {sourceid});

                    if (this._cache.TryGetValue(sourceid, out result) && result.TryGetDetailsById(childId, out details))
                    {
                        data = details;
                        return true;
                    }

                    data = null;
                    return false;
                }
            }

            /// <summary>
            /// Looks up only the page name. A reload here enumerates child pages without reading
            /// stats, so the stored source has names but no details, and a later details lookup for
            /// it misses and reloads again with stats.
            /// </summary>
            public bool TryGetDetails(int sourceid, int childId, out string childName, ICancellationToken ict)
            {
                lock(this.opLocker)
                {
                    SourceContainerCache bag;
                    string name;
                    if (this._cache.TryGetValue(sourceid, out bag) && bag.TryGetNameById(childId, out name))
                    {
                        childName = name;
                        return true;
                    }

                    bag = new SourceContainerCache(this._urlComparer);
                    foreach (var page in EnumerateChildPages(this._N3, sourceid, ict))
                    {
                        bag.Add(page.Id, GetTableName(page.Name));
                    }

                    if (bag.GetCount() != 0) 
                    {
                        this._cache[sourceid] = bag;
                    }
                    this._known.UnionWith(new[] {sourceid});

                    if (this._cache.TryGetValue(sourceid, out bag) && bag.TryGetNameById(childId, out name))
                    {
                        childName = name;
                        return true;
                    }

                    childName = null;
                    return false;
                }
            }

            /// <summary>
            /// Reads stats for every child page into a map of page id to page name and details; a
            /// page whose read fails is logged and left out. A repeated page id makes Add throw
            /// inside the callback, which the reader reports as a failed page.
            /// </summary>
            private Dictionary<int, KeyValuePair<string, ContainerDetails>> ReadChildDetails(int sourceid, ICancellationToken ict)
            {
                var details = new Dictionary<int, KeyValuePair<string, ContainerDetails>>();
                var pages = EnumerateChildPages(this._N3, sourceid, ict);
                var reader = new ContainerStatsReader(this._N2, this._N3, this._tracer, sourceid,
                    (stat, page) => details.Add(page.Id, new KeyValuePair<string, ContainerDetails>(page.Name, stat.Details)));
                reader.SetConcurrency(GetConcurrencyLimit());
                // Asynchronous reads need both a limit above 1 and the legacy service, which only
                // the IIxdevoService2 constructor sets.
                if (reader.GetConcurrency() > 1 && this._N2 != null)
                {
                    reader.ReadPagesAsync(pages, ict);
                }
                else
                {
                    reader.ReadPagesSync(pages, ict);
                }
                return details;
            }

            /// <summary>
            /// Evicts a source so its next lookup reloads it; _known keeps the id.
            /// </summary>
            public void RemoveSource(int sourceId)
            {
                lock(this.opLocker)
                {
                    this._cache.Remove(sourceId);
                }
            }

            /// <summary>
            /// False when the source is not cached; otherwise the count of page ids stored for it.
            /// </summary>
            public bool TryGetCount(int sourceId, out int count)
            {
                lock(this.opLocker)
                {
                    SourceContainerCache bag;
                    if (this._cache.TryGetValue(sourceId, out bag) && bag != null)
                    {
                        count = bag.GetCount();
                        return true;
                    }
                    count = 0;
                    return false;
                }
            }

            /// <summary>
            /// The id set is built before taking the lock, so a lazy sourceIds sequence is
            /// enumerated outside it.
            /// </summary>
            public void PruneSources(IEnumerable<int> sourceIds)
            {
                var actual = new HashSet<int>(sourceIds);
                lock(this.opLocker)
                {
                    foreach (var id in new List<int>(this._cache.Keys))
                    {
                        if (!actual.Contains(id))
                        {
                            this._cache.Remove(id);
                        }
                    }
                }
            }

            public int GetConcurrencyLimit()
            {
                return this._readConcurrency;
            }
            /// <summary>
            /// Read by ReadChildDetails on each reload, so a new value applies from the next one.
            /// </summary>
            public void SetConcurrencyLimit(int value)
            {
                this._readConcurrency = value;
            }

#region containerBuffer
            /// <summary>
            /// Two maps for one source: page id to table name, and table name to details. Details
            /// are reached from an id through its name, so pages sharing a table name share one
            /// details entry, the last one added.
            /// </summary>
            internal sealed class SourceContainerCache
            {
                private readonly Dictionary<string, ContainerDetails> d2Dcache;
                private readonly Dictionary<int, string> id2Dscache;

                public SourceContainerCache(IEqualityComparer<string> comparer)
                {
                    this.d2Dcache = new Dictionary<string, ContainerDetails>(comparer);
                    this.id2Dscache = new Dictionary<int, string>();
                }
                /// <summary>
                /// Counts page ids only; a source filled by the name-only Add reports pages even
                /// though it holds no details.
                /// </summary>
                public int GetCount()
                {
                    return this.id2Dscache.Count;
                }
                public void Add(int id, string name, ContainerDetails details)
                {
                    this.id2Dscache[id] = name;
                    this.d2Dcache[name] = details;
                }
                public void Add(int id, string name)
                {
                    this.id2Dscache[id] = name;
                }
                public bool TryGetDetailsByName(string name, out ContainerDetails details)
                {
                    return this.d2Dcache.TryGetValue(name, out details);
                }
                /// <summary>
                /// False when the id is unknown or its name has no details.
                /// </summary>
                public bool TryGetDetailsById(int id, out ContainerDetails details)
                {
                    details = null;

                    string name;
                    if (!this.TryGetNameById(id, out name))
                    {
                        return false;
                    }
                    
                    return this.TryGetDetailsByName(name, out details);
                }
                public bool TryGetNameById(int id, out string name)
                {
                    return this.id2Dscache.TryGetValue(id, out name);
                }
            }
#endregion

            /// <summary>
            /// Page reader used for cache reloads: completed stats go to the callback, while starts
            /// and failures go only to the log, tagged with the source id.
            /// </summary>
            internal sealed class ContainerStatsReader : ChildPageReaderBase
            {
                private readonly Action<ContainerStat<ContainerDetails>, ChildPage> pageCompleted;
                private readonly int sourceId;

                public ContainerStatsReader(IIxdevoService2<Document, ContainerStat<ContainerDetails>> legacyIxdevoService, IIxdevoService3<Document, ContainerStat<ContainerDetails>> ixdevoService, ILog logger, int sourceId, Action<ContainerStat<ContainerDetails>, ChildPage> pageCompleted)
                    : base(legacyIxdevoService, ixdevoService, logger)
                {
                    this.sourceId = sourceId;
                    this.pageCompleted = pageCompleted;
                }

                protected override void OnPageCompleted(ContainerStat<ContainerDetails> stat, ChildPage page)
                {
                    this.pageCompleted(stat, page);
                }

                protected override void OnPageFailed(ChildPage page, Exception ex)
                {
                    this.logger.Error(string.Format(EncodedStrings.Decode(1630806539), page.Name, this.sourceId, ex));
                }

                protected override void OnPageStarted(ChildPage page)
                {
                    this.logger.Debug(string.Format(EncodedStrings.Decode(1630806593), page.Name, this.sourceId));
                }
            }
        }

        /// <summary>
        /// Page reader used by ConsumeChildPages: completed stats go to the callback and starts are
        /// logged. A failed page is logged and raised as an Error-severity event for the instance
        /// and database of the set url, which also records the error through AddError.
        /// </summary>
        private sealed class DocumentPageReader : ChildPageReaderBase
        {
            private readonly Action<ContainerStat<ContainerDetails>, ChildPage> pageCompleted;
            private readonly string url;
            private readonly DcReceiver receiver;

            public DocumentPageReader(IIxdevoService2<Document, ContainerStat<ContainerDetails>> legacyIxdevoService, IIxdevoService3<Document, ContainerStat<ContainerDetails>> ixdevoService, ILog logger, DcReceiver receiver, string url, Action<ContainerStat<ContainerDetails>, ChildPage> pageCompleted)
                : base(legacyIxdevoService, ixdevoService, logger)
            {
                this.receiver = receiver;
                this.url = url;
                this.pageCompleted = pageCompleted;
            }

            protected override void OnPageCompleted(ContainerStat<ContainerDetails> stat, ChildPage page)
            {
                this.pageCompleted(stat, page);
            }

            protected override void OnPageFailed(ChildPage page, Exception ex)
            {
                this.logger.Error(string.Format(EncodedStrings.Decode(1630806710), page.Name, this.url, ex));
                this.receiver.RaiseDcReceiveErrorEvent(UrlSegmentsFrom3Url(this.url), UrlDatabaseSegmentFrom3Url(this.url), SeverityLevel.Error, ex);
            }

            protected override void OnPageStarted(ChildPage page)
            {
                this.logger.Debug(string.Concat(EncodedStrings.Decode(1630806779), page.Name, EncodedStrings.Decode(1630806765), this.url, EncodedStrings.Decode(1630806547)));
            }
        }

        /// <summary>
        /// Query with no numeric ids and a zero time range. Each read of Instance, Database, Schema
        /// or Table returns a new GUID string, so the url built from it differs on every call and
        /// its id is always null.
        /// </summary>
        private sealed class RefreshDocumentQuery : VelleNoSqlDocumentQuery, IDocumentQuery
        {
            public DateTime TimeStamp => DateTime.UtcNow;

            public string Instance => Guid.NewGuid().ToString();

            public string Database => Guid.NewGuid().ToString();

            public string Schema => Guid.NewGuid().ToString();

            public string Table => Guid.NewGuid().ToString();

            public int? DatabaseId => null;

            public int? SchemaId => null;

            public int? TableId => null;

            public TimeSpan TimeStampRange => TimeSpan.Zero;

            /// <summary>
            /// Classification requests are ignored.
            /// </summary>
            public void Classify(ICollection<Taxonomy> taxonomies)
            {
            }
        }
        #endregion
    }
}
