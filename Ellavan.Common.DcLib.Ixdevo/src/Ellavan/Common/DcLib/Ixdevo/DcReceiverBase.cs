/*
 * Keeps a local document store in step with a remote classification service and answers
 * classification queries from that store. A background thread started by Start repeats a cycle:
 * open the store, run the derived Consume step, merge pending health errors, then sleep for the
 * shortest configured interval unless ResetSources or StopAsync wakes it early. Stored documents,
 * names, source sets and taxonomies are matched by unique id and URL. Each classification is
 * appended with its timestamp, so the latest one at or before a given time describes a document.
 * Queries from BeginClassify or Refresh run under a reader lock that cleanup takes as a writer,
 * and failures are gathered per error target into health records.
 */
#nullable enable
namespace Ellavan.Common.DcLib.Ixdevo
{
    using Ellavan.Common.DcLib.Storage;
    using Ellavan.Common.DcLib.Utils;
    using Ellavan.Common.SitLib.AsyncUtil;
    using Ellavan.Common.SitLib.Utils;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Document = Ellavan.Common.DcLib.Dto.Document;
    using Classification = Ellavan.Common.DcLib.Dto.Classification;

    /// <summary>
    /// Derived classes supply the comparers, the conversion of service sources into source sets,
    /// the refresh queries and the Consume step; the storage lookups, id caching, loop and locking
    /// around them are done here.
    /// </summary>
    public abstract class DcReceiverBase<TDocument, TContainerStats, TDocumentQuery, TErrorTarget> :
        IDcReceiver,
        IDocumentClassifier<TDocumentQuery>,
        IDcReceiverHealthProvider<TErrorTarget>,
        IDisposable
        where TDocument : NamedDocument
        where TContainerStats : ContainerStat
        where TDocumentQuery : IDocumentQuery
    {
        protected class ConsumerState
        {
            private int lastDocCount = 0;
            public int LastDocumentCount { get { return lastDocCount; } set { lastDocCount = value; } }

            private DateTime lastRead = DateTime.MinValue;
            public DateTime LastReadTime { get { return lastRead; } set { lastRead = value; } }
        }

        /// <summary>
        /// Map from error target to the last error reported for it, built with the supplied
        /// comparer; the public members lock the map, so they can be called from several threads.
        /// </summary>
        protected class HealthInfo
        {
            protected readonly Dictionary<TErrorTarget, ErrorInfo<TErrorTarget>> errors;
            private readonly IEqualityComparer<TErrorTarget> targetComparer;

            protected IEqualityComparer<TErrorTarget> TargetComparer { get { return targetComparer; } }

            #region Constructors

            public HealthInfo(IEqualityComparer<TErrorTarget> targetComparer)
            {
                this.targetComparer = targetComparer;
                this.errors = new Dictionary<TErrorTarget, ErrorInfo<TErrorTarget>>(TargetComparer);
            }

            public HealthInfo(HealthInfo src) // thread-safe copy constructor
            {
                this.targetComparer = src.TargetComparer;
                lock (src.errors)
                    this.errors = new Dictionary<TErrorTarget, ErrorInfo<TErrorTarget>>(src.errors, TargetComparer);
            }
            #endregion Constructors

            /// <summary>
            /// Returns a snapshot list: later changes do not show in it, and it can be enumerated
            /// without holding the lock.
            /// </summary>
            public ICollection<ErrorInfo<TErrorTarget>> Errors
            {
                get
                {
                    lock (errors)
                        return new List<ErrorInfo<TErrorTarget>>(errors.Values);
                }
            }

            /// <summary>
            /// Replaces any earlier entry for the same target, so only the last error per target is
            /// kept; the time given here survives later Update calls for as long as the target
            /// keeps reporting errors.
            /// </summary>
            public void Add(TErrorTarget et, DateTime lsct, Exception ex)
            {
                lock (errors)
                    errors[et] = new ErrorInfo<TErrorTarget>(et, lsct, ex);
            }
            /// <summary>
            /// Builds a new record holding only the targets present in hi: each takes hi's error
            /// but keeps this record's time when the target was already listed. Targets listed here
            /// but absent from hi are dropped, so an error disappears once a pass reports none for
            /// it. Example: this {A at 10:00} and hi {A at 10:05 with error E2, B} give {A at 10:00
            /// with E2, B}.
            /// </summary>
            public HealthInfo Update(HealthInfo hi)
            {
                var res = new HealthInfo(TargetComparer);
                lock (errors)
                {
                    foreach (var e in hi.Errors)
                    {
                        var x = e;
                        if (errors.TryGetValue(e.Target, out ErrorInfo<TErrorTarget> origItem))
                            x = new ErrorInfo<TErrorTarget>(e.Target, origItem.LastSuccessfulConsumptionTime, e.LastError);
                        res.errors.Add(e.Target, x);
                    }
                }
                return res;
            }
            /// <summary>
            /// Like Update, but limited to the targets in tList: inside that scope the result
            /// follows hi, outside it this record's entries are kept unchanged. Example: this {A,
            /// C}, hi empty and scope {C} give {A}, clearing C after a successful pass while A
            /// stays.
            /// </summary>
            public HealthInfo UpdateTarget(HealthInfo hi, ICollection<TErrorTarget> tList)
            {
                var tSet = new HashSet<TErrorTarget>(tList, TargetComparer);
                HealthInfo res = Update(hi);
                foreach (var e in res.Errors)
                {
                    if (!tSet.Contains(e.Target))
                        res.errors.Remove(e.Target);
                }
                // Entries of hi outside the scope were removed above, so adding this record's
                // out-of-scope entries cannot collide with a key already in res.
                foreach (var e in this.Errors)
                {
                    if (!tSet.Contains(e.Target))
                        res.errors.Add(e.Target, e);
                }
                return res;
            }
        }

        /// <summary>
        /// Writes classified documents for one source set and remembers every stored id it touched,
        /// so the rest of the source set can afterwards be marked unclassified; the remembered ids
        /// grow across Update calls until Clear.
        /// </summary>
        protected class ClassificationsUpdater
        {
            private readonly DcReceiverBase<TDocument, TContainerStats, TDocumentQuery, TErrorTarget> owner;
            private readonly ILog trace;
            private readonly SourceSet sourceSet;
            private readonly HashSet<long> processedDocIds = new HashSet<long>();

            public ClassificationsUpdater(DcReceiverBase<TDocument, TContainerStats, TDocumentQuery, TErrorTarget> dcr, SourceSet ss)
            {
                this.owner = dcr;
                this.sourceSet = ss;
                this.trace = dcr.trace;
            }

            public int Count { get { return processedDocIds.Count; } }

            public void Clear()
            {
                processedDocIds.Clear();
            }

            /// <summary>
            /// For each document the stored exact matches are checked, and it counts as up to date
            /// when one of them already has these taxonomies as its latest classification.
            /// Otherwise the document goes into the result and is stored, as a new document when
            /// nothing matched or as a new classification on the last match seen. Matches are
            /// recorded up to the first one that is up to date.
            /// </summary>
            public ICollection<ClassifiedDocument<TDocument>> Update(IEnumerable<ClassifiedDocument<TDocument>> docList)
            {
                var nonMatchDocList = new List<ClassifiedDocument<TDocument>>();
                foreach (var cd in docList)
                {
                    bool upToDate = false;
                    Document? lastFound = null;
                    foreach (var dStored in owner.FindDocumentExact(cd.Doc))
                    {
                        lastFound = dStored;
                        processedDocIds.Add(dStored.Id);
                        if (owner.CheckLatestTaxomomies(dStored.Id, cd.TaxList))
                        {
                            upToDate = true;
                            break;
                        }
                    }
                    if (!upToDate)
                    {
                        nonMatchDocList.Add(cd);
                        if (lastFound == null)
                            processedDocIds.Add(owner.AddDocument(cd, sourceSet));
                        else
                            owner.AddClassifications(cd, lastFound.Id);
                    }
                }
                return nonMatchDocList;
            }

            /// <summary>
            /// Lists the source set's stored ids that no Update call on this instance recorded.
            /// </summary>
            public ICollection<long> EnumerateUnclassified()
            {
                var res = new List<long>();
                foreach (var docId in owner.dstor.EnumerateDocumentIdBySourceSetId(owner.GetSourceSetId(sourceSet)))
                {
                    if (!processedDocIds.Contains(docId))
                        res.Add(docId);
                }
                return res;
            }

            /// <summary>
            /// Gives each listed document an empty classification unless its latest one is already
            /// empty; all records written here share one timestamp taken before the loop.
            /// </summary>
            public void UpdateUnclassified(IEnumerable<long> uncl)
            {
                ICollection<Taxonomy> txList = new Taxonomy[0];
                var ts = DateTime.UtcNow;
                foreach (var docId in uncl)
                {
                    if (!owner.CheckLatestTaxomomies(docId, txList))
                        owner.AddClassifications(txList, ts, docId);
                }
            }
        }

        /// <summary>
        /// Orders classifications newest first because the CompareTo result is negated, so a 10:05
        /// entry sorts before a 10:00 one.
        /// </summary>
        protected class DtoClassificationTimeComparer : IComparer<Classification>
        {
            public static readonly DtoClassificationTimeComparer Instance = new DtoClassificationTimeComparer();

            public int Compare(Classification x, Classification y)
            {
                return -x.TimeStamp.CompareTo(y.TimeStamp);
            }
        }

        /// <summary>
        /// Auto-reset flag for the consume loop: a Signal given while nobody waits is remembered
        /// and the next wait returns at once. WaitForSignal clears the flag whether it woke from a
        /// signal or from the timeout, so one signal releases one wait.
        /// </summary>
        private sealed class RefreshSignal
        {
            private bool signaled;
            private readonly object sync = new object();

            public void Signal()
            {
                lock (sync)
                {
                    // Repeated signals before a wait collapse into one.
                    if (!signaled)
                    {
                        signaled = true;
                        Monitor.Pulse(sync);
                    }
                }
            }

            public void WaitForSignal(TimeSpan timeout)
            {
                lock (sync)
                {
                    // Monitor.Wait releases sync while it waits, which lets Signal take the lock
                    // and pulse.
                    if (!signaled)
                        Monitor.Wait(sync, timeout);
                    signaled = false;
                }
            }
        }

        /// <summary>
        /// Runs the given work on a long-running task started by the constructor and reports
        /// completion through the base class; an exception from the work is stored in
        /// AsyncException instead of escaping the task.
        /// </summary>
        private sealed class AsyncRefreshResult : AsyncResultBase<object>
        {
            private readonly Action<CancellationToken> work;
            private readonly Action onAbort;
            private readonly ILog log;
            private readonly Task task;
            private readonly CancellationTokenSource cts;

            public AsyncRefreshResult(Action<CancellationToken> work, Action onAbort, ILog log, AsyncCallback? cb, object? state)
                : base(cb, state)
            {
                this.work = work;
                this.onAbort = onAbort;
                this.log = log;
                this.cts = new CancellationTokenSource();
                this.task = Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
            }

            private void Run()
            {
                try
                {
                    work(cts.Token);
                }
                catch (Exception ex)
                {
                    this.AsyncException = ex;
                }
                this.OnComplete(false);
            }

            /// <summary>
            /// Moves the completion callback onto the thread pool, so the caller's callback does
            /// not run on the worker task.
            /// </summary>
            protected override void InvokeCallback()
            {
                ThreadPool.QueueUserWorkItem(InvokeBaseCallback, null);
            }

            /// <summary>
            /// Cancellation is cooperative: the work stops only where it checks the token or where
            /// the token is wired to a database cancel.
            /// </summary>
            public override void Abort()
            {
                if (onAbort != null)
                    onAbort();
                cts.Cancel();
            }

            /// <summary>
            /// Waits for the work to return before the task and token source are disposed, so the
            /// token source outlives the work.
            /// </summary>
            public override void Close()
            {
                base.Close();
                task.Wait();
                task.Dispose();
                cts.Dispose();
            }

            private void InvokeBaseCallback(object? state)
            {
                base.InvokeCallback();
            }
        }

        #region Protected members

        /// <summary>
        /// Target used for errors that belong to no specific target, both by Refresh and by error
        /// events.
        /// </summary>
        protected abstract TErrorTarget MakeCommonTarget();
        /// <summary>
        /// Used for the HealthInfo maps built by this class and for the scope sets they compare
        /// against.
        /// </summary>
        protected abstract IEqualityComparer<TErrorTarget> ErrorTargetComparer { get; }

        protected abstract IEnumerable<TDocumentQuery> GetRefreshQueries();
        /// <summary>
        /// These comparers are read by the constructor while the dictionaries are built, before any
        /// derived constructor body runs, so overrides must not depend on fields assigned there.
        /// </summary>
        protected abstract IEqualityComparer<SourceSet> SourceSetComparer { get; }
        protected abstract IEqualityComparer<FeedConsumer> FeedConsumerComparer { get; }
        protected abstract IEqualityComparer<Taxonomy> TaxonomyComparer { get; }
        protected abstract IEqualityComparer<string> DocumentUrlComparer { get; }

        /// <summary>
        /// Maps each source set to the ids of the service sources it allows; FilterSources and
        /// UpdateSourceSets rely on this result.
        /// </summary>
        protected abstract IDictionary<SourceSet, HashSet<int>> ConvertToSourceSets(IEnumerable<Source> sources);

        /// <summary>
        /// Supplies the URL and unique id used to match stored documents; a null id makes matching
        /// fall back to the URL alone.
        /// </summary>
        protected interface IDocumentAdapter<T>
        {
            string GetDocumentUrl(T doc);
            string GetDocumentId(T doc);
        }

        protected abstract class NamedDocumentAdapter<T> : IDocumentAdapter<T> where T : NamedDocument
        {
            public string GetDocumentUrl(T doc) { return doc.Url; }
            public abstract string GetDocumentId(T doc);
        }

        /// <summary>
        /// Adapters for stored documents and for incoming queries; both feed the matching rules in
        /// FindDocumentExact, AddDocument and FindDocuments.
        /// </summary>
        protected abstract IDocumentAdapter<TDocument> DocumentAdapter { get; }
        protected abstract IDocumentAdapter<TDocumentQuery> DocumentQueryAdapter { get; }

        /// <summary>
        /// Readers are classification calls, taken with a zero timeout; writers are cleanup and
        /// compaction, which wait without a time limit but stop on cancelToken.
        /// </summary>
        protected readonly AsyncRwLock resourceLock = new AsyncRwLock();
        /// <summary>
        /// Lets only one thread open the store in InitDocStor.
        /// </summary>
        private readonly AsyncRwLock docStorInitLock = new AsyncRwLock();
        /// <summary>
        /// Source ids allowed per source set, replaced as a whole by UpdateSourceSets.
        /// </summary>
        protected Dictionary<SourceSet, HashSet<int>> sourceSetToSources;
        /// <summary>
        /// Source ids found not to belong to a source set, so FilterSources can refuse them without
        /// rereading sources from the service.
        /// </summary>
        protected Dictionary<SourceSet, HashSet<int>> sourcesBlackList;
        /// <summary>
        /// Storage-id caches keyed by the derived comparers; each is filled lazily and also serves
        /// as its own lock.
        /// </summary>
        private Dictionary<SourceSet, long> sourceSetId;
        private Dictionary<Taxonomy, long> taxonomyId;
        protected DateTime lastSourceUpdate = DateTime.MinValue;
        protected DateTime lastOldDataDelete = DateTime.MinValue;
        protected object stopLock = new object();

        /// <summary>
        /// healthInfo is what Errors reports; healthInfoUpdate collects errors during a consume
        /// pass and is merged into healthInfo by OnConsumeEnd.
        /// </summary>
        private HealthInfo healthInfo;
        private HealthInfo healthInfoUpdate; // must be locked along with healthInfo 

        /// <summary>
        /// Ignores the version and returns the fixed answer; Valid is the default for
        /// versionValidator.
        /// </summary>
        protected class IxdevoVersionConstantValidator : IIxdevoVersionValidator
        {
            private readonly bool isValid;

            public IxdevoVersionConstantValidator(bool isValid)
            {
                this.isValid = isValid;
            }

            public static readonly IxdevoVersionConstantValidator Valid = new IxdevoVersionConstantValidator(true);
            public static readonly IxdevoVersionConstantValidator Invalid = new IxdevoVersionConstantValidator(false);

            public bool IsValidValue { get { return isValid; } }

            public bool IsValid(Version vers)
            {
                return IsValidValue;
            }
        }
        protected IIxdevoVersionValidator versionValidator = IxdevoVersionConstantValidator.Valid;


        protected readonly IIxdevoService3<TDocument, TContainerStats> ndcs;
        protected readonly ILog trace;
        private readonly object healthInfoUpdateLock = new object();
        /// <summary>
        /// Null selects an in-memory store in InitDocStor.
        /// </summary>
        private readonly string docStorPath;
        private DocStor? docStor = null;
        /// <summary>
        /// Operator used by the consume loop and the storage helpers; classification queries open
        /// their own operator instead.
        /// </summary>
        protected DbOperator dstor;
        protected bool isDocStorInit = false;
        /// <summary>
        /// Replaced by Start on restart, because StopAsync cancels it and a cancelled source cannot
        /// be reset.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Links cancellation of the loop's token to dstor.Cancel; disposed and renewed together
        /// with the token source.
        /// </summary>
        private CancellationTokenRegistration dstorCancelReg;
        protected bool forceSrcUpdate = false;
        protected bool stopInvoked = false;
        protected bool stopped = false;
        private bool started = false;
        protected Action? stopCb = null;
        /// <summary>
        /// Wrapper over cancellationTokenSource.Token, rebuilt whenever the source is.
        /// </summary>
        protected Ellavan.Common.SitLib.Utils.ICancellationToken cancelToken;
        private bool disposed = false;
        /// <summary>
        /// One minute by default; ComputeLoopPause uses the shortest of this and two settings.
        /// </summary>
        private TimeSpan consumeLoopPause = TimeSpan.FromMinutes(1);
        protected TimeSpan ConsumeLoopPause { get { return consumeLoopPause; } set { consumeLoopPause = value; } }

        /// <summary>
        /// Wakes the consume loop early from its pause.
        /// </summary>
        private readonly RefreshSignal stayOutEvent = new RefreshSignal();
        /// <summary>
        /// Keys are the feed consumers in use and values their ConsumerState; the dictionary also
        /// serves as the lock for consumer bookkeeping.
        /// </summary>
        protected Dictionary<FeedConsumer, object> fcCounters;

        public event DcReceiveCommonErrorEventHandler? DcReceiveCommonErrorEvent;

        #endregion Protected members

        #region Constructors

        /// <summary>
        /// docStorPath may be null only in standalone mode. The dictionaries are created before
        /// InitHealthInfo, InitHandlers and InitState, because InitState clears them and creates
        /// the first cancellation source.
        /// </summary>
        private DcReceiverBase(IIxdevoService3<TDocument, TContainerStats> ndcs, string? docStorPath, bool modeStandalone, ILog trace)
        {
            trace.Info(string.Format("ctor(modeStandalone={0}, docStorPath={1})", modeStandalone, docStorPath));

            if (docStorPath == null)
                if (!modeStandalone)
                    throw new ArgumentNullException("docStorPath");
            if (ndcs == null)
                throw new ArgumentNullException("ndcs");
            if (trace == null)
                throw new ArgumentNullException("trace");

            this.ndcs = ndcs;
            this.docStorPath = docStorPath;
            this.trace = trace;

            this.sourceSetToSources = new Dictionary<SourceSet, HashSet<int>>(SourceSetComparer);
            this.sourceSetId = new Dictionary<SourceSet, long>(SourceSetComparer);
            this.sourcesBlackList = new Dictionary<SourceSet, HashSet<int>>(SourceSetComparer);
            this.taxonomyId = new Dictionary<Taxonomy, long>(TaxonomyComparer);
            this.fcCounters = new Dictionary<FeedConsumer, object>(FeedConsumerComparer);
            this.InitHealthInfo();
            this.InitHandlers();
            this.InitState();
        }

        /// <summary>A receiver whose document store is the file at docStorPath.</summary>
        protected DcReceiverBase(IIxdevoService3<TDocument, TContainerStats> ndcs, string docStorPath, ILog trace)
            : this(ndcs, docStorPath, false, trace)
        {
        }

        /// <summary>A standalone receiver whose document store is held in memory.</summary>
        protected DcReceiverBase(IIxdevoService3<TDocument, TContainerStats> ndcs, ILog trace)
            : this(ndcs, null, true, trace)
        {
        }
        #endregion Constructors

        #region Health monitoring

        private void InitHealthInfo()
        {
            this.healthInfo = new HealthInfo(ErrorTargetComparer);
            this.healthInfoUpdate = new HealthInfo(ErrorTargetComparer);
        }
        /// <summary>
        /// Records into the pending set only; Errors shows the entry after the next OnConsumeEnd.
        /// </summary>
        protected void AddError(TErrorTarget tet, Exception ex)
        {
            lock (healthInfoUpdateLock)
                healthInfoUpdate.Add(tet, DateTime.UtcNow, ex);
        }

        /// <summary>
        /// Returns a snapshot of the committed record, taken under the same lock that guards every
        /// replacement of healthInfo.
        /// </summary>
        public ICollection<ErrorInfo<TErrorTarget>> Errors
        {
            get
            {
                lock (healthInfoUpdateLock)
                    return this.healthInfo.Errors;
            }
        }

        #endregion Health monitoring

        #region Refresh

        /// <summary>
        /// Refresh runs on a background task; the abort action only logs before the token is
        /// cancelled, and EndRefresh completes the call.
        /// </summary>
        public IAsyncResult BeginRefresh(AsyncCallback? cb, object? state)
        {
            return new AsyncRefreshResult(
                ct => Refresh(ct),
                () => { trace.Warn("Refresh operation has been aborted"); },
                trace,
                cb, state);
        }
        public void EndRefresh(IAsyncResult iar)
        {
            var ar = AsyncResultBase<object>.End<AsyncRefreshResult>(iar);
        }

        /// <summary>
        /// Rereads sources from the service and reclassifies the queries from GetRefreshQueries. A
        /// BusyException, direct or wrapped, propagates without being recorded; any other failure
        /// is recorded under the common target. On success the common-target scope is committed
        /// empty, which clears an earlier common error.
        /// </summary>
        protected virtual void Refresh(CancellationToken ct)
        {
            Exception? ex = null;
            var hiNew = new HealthInfo(ErrorTargetComparer);
            try
            {
                ndcs.ReadSources(CancellationAdapter.ToCancellationToken(ct));
                Classify(GetRefreshQueries(), ct);
            }
            catch (Exception exa)
            {
                ex = exa;
                if (ex is BusyException || ex.InnerException is BusyException)
                    throw;
                hiNew.Add(MakeCommonTarget(), DateTime.UtcNow, ex);
            }
            UpdateHealthInfo(hiNew, new TErrorTarget[] { MakeCommonTarget() });
        }

        /// <summary>
        /// Commits hi straight into the reported record for the targets in scope only, bypassing
        /// the pending set.
        /// </summary>
        protected void UpdateHealthInfo(HealthInfo hi, ICollection<TErrorTarget> scope)
        {
            lock (healthInfoUpdateLock)
            {
                this.healthInfo = this.healthInfo.UpdateTarget(hi, scope);
            }
        }

        #endregion Refresh

        /// <summary>
        /// Copies the delegate first, so a handler removed concurrently cannot lead to a null call.
        /// </summary>
        protected virtual void RaiseDcReceiveCommonErrorEvent(SeverityLevel severity, Exception ex)
        {
            var handler = DcReceiveCommonErrorEvent;
            if (handler != null)
                handler(this, severity, ex);
        }

        /// <summary>
        /// True when more than interval has passed since last, or when last is not before now, as
        /// after the clock moves back. Example with last 10:00 and interval 5 min: at 10:06 true,
        /// at 10:03 false; a last of 10:10 seen at 10:03 gives true.
        /// </summary>
        public static bool CheckIntervalPass(DateTime last, TimeSpan interval)
        {
            var now = DateTime.UtcNow;
            return now - last > interval || last >= now;
        }

        /// <summary>
        /// Answers from the allow and block maps when it can; an unknown source id triggers a
        /// reread of sources from the service, and an id still not allowed is then blacklisted for
        /// the source set. The allow check comes first, so an id that became allowed is accepted
        /// even if it was once blacklisted.
        /// </summary>
        protected virtual bool FilterSources(SourceSet ss, int srcId)
        {
            if (sourceSetToSources.ContainsKey(ss) && sourceSetToSources[ss].Contains(srcId))
                return true;

            if (sourcesBlackList.ContainsKey(ss) && sourcesBlackList[ss].Contains(srcId))
                return false;

            UpdateSourceSets(ndcs.ReadSources(cancelToken));

            if (sourceSetToSources.ContainsKey(ss))
            {
                if (sourceSetToSources[ss].Contains(srcId))
                    return true;
            }

            if (!sourcesBlackList.ContainsKey(ss))
                sourcesBlackList.Add(ss, new HashSet<int>());
            sourcesBlackList[ss].Add(srcId);
            trace.Info(string.Format("Blacklisting access to the Share with ID {0} by IXDEVO path {1}", srcId, ss.UrlStartPath));
            return false;
        }

        /// <summary>
        /// Replaces the allowed sources, drops blacklist entries for source sets that no longer
        /// exist, and gives each current source set a storage id, which may insert new source-set
        /// rows.
        /// </summary>
        protected void UpdateSourceSets(IEnumerable<Source> sources)
        {
            sourceSetToSources = new Dictionary<SourceSet, HashSet<int>>(ConvertToSourceSets(sources), SourceSetComparer);
            // Copies the keys because the loop removes entries from the dictionary.
            foreach (var k in new List<SourceSet>(sourcesBlackList.Keys))
            {
                if (!sourceSetToSources.ContainsKey(k))
                    sourcesBlackList.Remove(k);
            }
            foreach (var ss in sourceSetToSources.Keys)
            {
                trace.Debug("Processing source set: " + ss.UrlStartPath);
                GetSourceSetId(ss);
            }
        }

        /// <summary>
        /// Creates consumers for new source sets and drops those whose source set was removed; both
        /// steps run under the fcCounters lock, which GetExtFeedConsumer re-enters on the same
        /// thread.
        /// </summary>
        protected void UpdateFeedConsumers()
        {
            lock (fcCounters)
            {
                foreach(var ss in sourceSetToSources.Keys)
                    GetExtFeedConsumer(ss);

                foreach (var fc in new List<FeedConsumer>(fcCounters.Keys))
                {
                    if (!sourceSetToSources.ContainsKey(fc.SourceSet))
                    {
                        trace.Info("Removing feed consumer \"" + fc.SourceSet.UrlStartPath);
                        fcCounters.Remove(fc);
                    }
                }
            }
        }

        protected virtual ConsumerData GetConsumerData(SourceSet ss)
        {
            var rec = GetExtFeedConsumer(ss);
            return rec.Data;
        }
        /// <summary>
        /// Updates the in-memory consumer first, then writes the serialized data; when no stored
        /// row was updated, a new row is added.
        /// </summary>
        protected virtual void SaveConsumerData(SourceSet ss, ConsumerData data)
        {
            var rec = GetExtFeedConsumer(ss);
            rec.UpdateData(data);
            var dataDto = new DcLib.Dto.FeedConsumer(GetSourceSetId(ss), SerializationHelper<ConsumerData>.Serialize(data));
            trace.Debug("Updating consumer data for path " + ss.UrlStartPath);
            if (!dstor.UpdateFeedConsumerData(dataDto))
            {
                trace.Info("Adding new consumer data record for path " + ss.UrlStartPath);
                dstor.AddFeedConsumer(dataDto);
            }
        }

        /// <summary>
        /// Returns the consumer already registered for the source set, found by a linear scan with
        /// FeedConsumerComparer, so repeated calls share one object. A new consumer is registered
        /// first and then loaded from the first stored record with the same source-set id; an
        /// unparsable record is logged and leaves the new consumer as constructed.
        /// </summary>
        private FeedConsumer GetExtFeedConsumer(SourceSet ss)
        {
            lock (fcCounters)
            {
                var fc = new FeedConsumer(ss);
                foreach (var fc2 in fcCounters.Keys)
                    if (FeedConsumerComparer.Equals(fc2, fc))
                        return fc2;
                {
                    long sid = GetSourceSetId(ss);
                    fcCounters.Add(fc, new ConsumerState());
                    foreach (var fcDto in dstor.EnumerateFeedConsumers())
                    {
                        if (fcDto.SourceSetId == sid)
                        {
                            if (SerializationHelper<ConsumerData>.TryParse(fcDto.Data, out ConsumerData? data))
                                fc.UpdateData(data);
                            else
                                trace.Error("Corrupted storage feed consumer data record \"" + fcDto.Data + "\" for IXDEVO path \"" + ss.UrlStartPath);
                            break;
                        }
                    }
                    return fc;
                }
            }
        }

        #region Storage operations

        /// <summary>
        /// Strict match: with a unique id, stored documents must carry that id and the same URL;
        /// without one, only stored documents under the URL that have no unique id count. A
        /// document with an id therefore never matches a stored one without an id, nor the reverse.
        /// </summary>
        protected virtual ICollection<Document> FindDocumentExact(TDocument doc)
        {
            var res = new List<Document>();
            var docId = this.DocumentAdapter.GetDocumentId(doc);
            var docUrl = this.DocumentAdapter.GetDocumentUrl(doc);
            if (docId != null)
            {
                foreach (var dStored in dstor.FindDocumentByUniqueId(docId))
                    if (dstor.FindNameByNameId(dStored.NameId) == docUrl)
                        res.Add(dStored);
            }
            else
            {
                foreach (var nameId in dstor.FindNameIdByName(docUrl))
                    foreach (var dStored in dstor.FindDocumentByNameId(nameId))
                        if (dStored.UniqueId == null)
                            res.Add(dStored);
            }
            return res;
        }
        protected virtual ICollection<Document> FindDocumentExact(IEnumerable<ClassifiedDocument<TDocument>> docList)
        {
            var res = new List<Document>();
            foreach (var cd in docList)
                res.AddRange(FindDocumentExact(cd.Doc));
            return res;
        }
        /// <summary>
        /// Bulk path: loads the documents and their taxonomy ids into two temporary tables and has
        /// the store apply them to the source set in one call; both tables are disposed after the
        /// call, the inner one first.
        /// </summary>
        protected virtual int UpdateClassifications2(IEnumerable<ClassifiedDocument<TDocument>> docList, SourceSet ss)
        {
            using (var dClTempTable = new DbOperator.ClassificationsUpdateTempTable(dstor, ConvertDocs(docList)))
            {
                dClTempTable.Insert();

                using (var dTaxTempTable = new DbOperator.TaxonomySetTempTable(dstor, ConvertTx(docList)))
                {
                    dTaxTempTable.Insert();

                    return dstor.UpdateClassifications(dClTempTable.TableName, dTaxTempTable.TableName, GetSourceSetId(ss));
                }
            }
        }
        /// <summary>
        /// Row numbers start at 1 and follow the order of docList; ConvertTx numbers rows the same
        /// way, so docList must yield the same items in the same order on both passes.
        /// </summary>
        protected IEnumerable<Tuple<long, long, string, string>> ConvertDocs(IEnumerable<ClassifiedDocument<TDocument>> docList)
        {
            long row = 1;
            foreach (var cd in docList)
            {
                yield return new Tuple<long, long, string, string>(
                    row, (long)CommonDbOperator.ToUnixTime(cd.TimeStamp),
                    this.DocumentAdapter.GetDocumentId(cd.Doc),
                    this.DocumentAdapter.GetDocumentUrl(cd.Doc));
                row++;
            }
        }
        /// <summary>
        /// docRow advances for every document, including those with no taxonomies, so its numbers
        /// stay aligned with ConvertDocs. Example: documents with taxonomies {a, b}, {} and {c}
        /// give (1, a), (1, b) and (3, c).
        /// </summary>
        protected IEnumerable<Tuple<long, long>> ConvertTx(IEnumerable<ClassifiedDocument<TDocument>> docList)
        {
            long docRow = 1;
            foreach (var cd in docList)
            {
                foreach (var tx in cd.TaxList)
                {
                    yield return new Tuple<long, long>(docRow, this.GetTaxonomyId(tx));
                }
                docRow++;
            }
        }

        /// <summary>
        /// Stores the batch through ClassificationsUpdater and, when asked, gives an empty
        /// classification to the source set's documents that were neither found nor added in this
        /// batch; returns the documents whose stored latest classification differed.
        /// </summary>
        protected virtual ICollection<ClassifiedDocument<TDocument>> UpdateClassifications(IEnumerable<ClassifiedDocument<TDocument>> docList, SourceSet ss, bool updateUnclassified)
        {
            var upd = new ClassificationsUpdater(this, ss);
            var nonMatchDocList = upd.Update(docList);
            if (updateUnclassified)
                upd.UpdateUnclassified(upd.EnumerateUnclassified());
            return nonMatchDocList;
        }

        /// <summary>
        /// Drops classifications stamped after utcNow and keeps the rest in their order.
        /// </summary>
        protected IEnumerable<Classification> FilterOutFuture(IEnumerable<Classification> clList, DateTime utcNow)
        {
            foreach (var cl in clList)
            {
                if (cl.TimeStamp <= utcNow)
                    yield return cl;
            }
        }
        /// <summary>
        /// Compares txList, as a set, with the taxonomies of the latest classification that is not
        /// in the future; when there is no such classification, only an empty txList counts as
        /// equal.
        /// </summary>
        protected virtual bool CheckLatestTaxomomies(long docId, ICollection<Taxonomy> txList)
        {
            var clList = new List<Classification>(FilterOutFuture(dstor.GetClassifications(docId), DateTime.UtcNow));
            if (clList.Count == 0)
            {
                return txList.Count == 0;
            }
            clList.Sort(DtoClassificationTimeComparer.Instance);
            var cl = clList[0];
            var storedTxList = dstor.GetTaxonomies(cl.Id);
            return CheckTaxEquals(
                new List<DcLib.Dto.Taxonomy>(storedTxList).ConvertAll(a => (Taxonomy)a),
                txList
                );
        }

        /// <summary>
        /// Same marking as UpdateUnclassified, but the ids to leave alone come from docIdSet.
        /// </summary>
        private void UpdateClose(HashSet<long> docIdSet, SourceSet srcSet)
        {
            var txList = new Taxonomy[] { };
            var ts = DateTime.UtcNow;
            foreach (var dstored in dstor.EnumerateDocumentIdBySourceSetId(GetSourceSetId(srcSet)))
            {
                if (!docIdSet.Contains(dstored))
                    if (!CheckLatestTaxomomies(dstored, txList))
                        AddClassifications(txList, ts, dstored);
            }
        }
        protected void AddDocuments(IEnumerable<ClassifiedDocument<TDocument>> docList, SourceSet ss)
        {
            foreach (var cd in docList)
                AddDocument(cd, ss);
        }
        /// <summary>
        /// Looks up the source-set id first, which inserts the source set into storage if needed.
        /// </summary>
        protected virtual long AddDocument(ClassifiedDocument<TDocument> cd, SourceSet ss)
        {
            GetSourceSetId(ss);
            var docUniqueId = DocumentAdapter.GetDocumentId(cd.Doc);
            return AddDocument(cd, ss, docUniqueId);
        }
        /// <summary>
        /// Reuses a stored document when one matches: with a unique id, one with that id and URL;
        /// without one, one under the URL that has no unique id. Otherwise a new document is added,
        /// reusing an existing name row for the URL if there is one. In every case the
        /// classification of cd is appended and the document id returned.
        /// </summary>
        protected virtual long AddDocument(ClassifiedDocument<TDocument> cd, SourceSet ss, string uniqueId)
        {
            long sid = GetSourceSetId(ss);
            var docUniqueId = uniqueId;
            var docUrl = DocumentAdapter.GetDocumentUrl(cd.Doc);
            if (docUniqueId != null)
            {
                {
                    foreach (var dStored in dstor.FindDocumentByUniqueId(docUniqueId))
                    {
                        if (dstor.FindNameByNameId(dStored.NameId) == docUrl)
                        {
                            AddClassifications(cd, dStored.Id);
                            return dStored.Id;
                        }
                    }
                }
            }
            long? nameId = null;
            foreach (var nid in dstor.FindNameIdByName(docUrl))
            {
                // With a unique id the first name row is enough, since documents were already
                // searched by id; without one, nameId ends as the last name row scanned when none
                // of them held a match.
                nameId = nid;
                if (docUniqueId != null)
                    break;
                foreach (var d in dstor.FindDocumentByNameId(nid))
                {
                    if (d.UniqueId == null)
                    {
                        AddClassifications(cd, d.Id);
                        return d.Id;
                    }
                }
            }
            if (nameId == null)
                nameId = dstor.AddDocumentName(DocumentAdapter.GetDocumentUrl(cd.Doc));
            var newDocId = dstor.AddDocument(sid, (long)nameId, docUniqueId);
            AddClassifications(cd, newDocId);
            return newDocId;
        }
        protected long AddClassifications(ClassifiedDocument<TDocument> cd, long docId)
        {
            return AddClassifications(cd.TaxList, cd.TimeStamp, docId);
        }
        /// <summary>
        /// Appends a classification row stamped ts and links its taxonomies, resolving or creating
        /// each taxonomy id; an empty list still writes the row, which is how documents are marked
        /// unclassified.
        /// </summary>
        protected long AddClassifications(ICollection<Taxonomy> txList, DateTime ts, long docId)
        {
            long clid = dstor.AddClassifications(docId, ts);
            dstor.AddTaxonomySet(clid, new List<Taxonomy>(txList).ConvertAll(x => GetTaxonomyId(x)));
            return clid;
        }
        private List<Taxonomy> taxonomies = new List<Taxonomy>();
        /// <summary>
        /// Replaces the cached taxonomy list and logs it at Info only when its set of taxonomies
        /// changed.
        /// </summary>
        protected void UpdateTaxonomies(IEnumerable<Taxonomy> taxList)
        {
            lock (taxonomies)
            {
                bool ch = !CheckTaxEquals(taxonomies, taxList);
                taxonomies.Clear();
                taxonomies.AddRange(taxList);
                var s = string.Format("Available taxonomies: {0}", string.Join("; ", taxonomies.ConvertAll(a => a.Name).ToArray()));
                if (ch)
                    trace.Info(s);
                else
                    trace.Debug(s);
            }
        }

        /// <summary>
        /// Returns the storage id for a source set: from the cache, then after loading all stored
        /// source sets into it, and last by inserting a new row. The lock covers the whole
        /// sequence, so concurrent callers on this instance do not both insert the same source set.
        /// </summary>
        protected long GetSourceSetId(SourceSet ss)
        {
            long res;
            lock (sourceSetId)
            {
                if (this.sourceSetId.TryGetValue(ss, out res))
                    return res;

                foreach (var x in dstor.EnumerateSourceSets())
                {
                    var storedSourceSet = new SourceSet(x.UrlStartPath);
                    if (!this.sourceSetId.ContainsKey(storedSourceSet))
                        this.sourceSetId.Add(storedSourceSet, x.Id);
                }
                if (this.sourceSetId.TryGetValue(ss, out res))
                    return res;

                res = dstor.AddSourceSet(ss).Id;
                this.sourceSetId.Add(ss, res);
                return res;
            }
        }
        /// <summary>
        /// Same cache, reload and insert sequence as GetSourceSetId, for taxonomies keyed by
        /// TaxonomyComparer.
        /// </summary>
        private long GetTaxonomyId(Taxonomy tx)
        {
            long res;
            lock (taxonomyId)
            {
                if (this.taxonomyId.TryGetValue(tx, out res))
                    return res;

                foreach (var t in dstor.EnumerateTaxonomies())
                {
                    var storedTaxonomy = new Taxonomy(t.Name, t.BitId);
                    if (!this.taxonomyId.ContainsKey(storedTaxonomy))
                        this.taxonomyId.Add(storedTaxonomy, t.Id);
                }
                if (this.taxonomyId.TryGetValue(tx, out res))
                    return res;

                res = dstor.AddTaxonomy(tx).Id;
                this.taxonomyId.Add(tx, res);
                return res;
            }
        }
        /// <summary>
        /// Looks up the name for a bit id in the cached taxonomy list; returns false when the id is
        /// not there.
        /// </summary>
        private bool TaxonomyName(int bitId, out string? name)
        {
            name = null;
            lock (taxonomies)
            {
                Taxonomy tx = taxonomies.Find(a => a.BitId == bitId);
                if (tx != null)
                {
                    name = tx.Name;
                    return true;
                }
                return false;
            }
        }
        #endregion Storage operations

        /// <summary>
        /// Sets the flag, then wakes the consume loop early.
        /// </summary>
        public void ResetSources()
        {
            CheckDisposed();
            forceSrcUpdate = true;
            stayOutEvent.Signal();
            trace.Info("Forcing update of sources");
        }
        /// <summary>
        /// Starts a new consume thread, either on a fresh instance or after the previous loop has
        /// set stopped; a running or still-stopping loop makes it throw. On restart, the
        /// cancellation source that StopAsync cancelled is replaced, and the store operator's
        /// cancellation is reset and re-registered on the new token.
        /// </summary>
        public void Start()
        {
            CheckDisposed();
            lock (stopLock)
            {
                trace.Info("Task started");
                if (started && !stopped)
                {
                    trace.Error("Task can not be started, it is busy");
                    throw new InvalidOperationException();
                }
                if (started)
                {
                    this.dstorCancelReg.Dispose();
                    this.cancellationTokenSource = new CancellationTokenSource();
                    this.cancelToken = CancellationAdapter.ToCancellationToken(cancellationTokenSource.Token);
                    if (isDocStorInit)
                    {
                        // The operator's own source was cancelled by the stop as well.
                        this.dstor.ResetCancellation();
                        this.dstorCancelReg = cancellationTokenSource.Token.Register(this.dstor.Cancel);
                    }
                }
                this.stopInvoked = false;
                this.stopped = false;
                // started is set after the thread starts, but both happen under stopLock, so
                // StopAsync cannot observe the gap.
                new Thread(ConsumeLoop).Start();
                this.started = true;
            }
        }
        /// <summary>
        /// Cancels the token and wakes the loop; cb then runs on the loop thread once the loop
        /// exits. If the loop was never started, cb is queued to the thread pool instead. A second
        /// stop before the next Start throws.
        /// </summary>
        public void StopAsync(Action cb)
        {
            lock (stopLock)
            {
                trace.Info("Task stopped");
                if (!started) // then stopped == false as well
                {
                    ThreadPool.QueueUserWorkItem(a => cb());
                    return;
                }
                if (stopInvoked)
                {
                    trace.Error("Task can not be stopped, it is already being stopped");
                    throw new InvalidOperationException();
                }
                this.stopInvoked = true;
                this.stopCb = cb;
                cancellationTokenSource.Cancel();
                stayOutEvent.Signal();
            }
        }
        public void SuspendAsync(Action cb)
        {
            CheckDisposed();
            trace.Info("Task suspended");
            StopAsync(cb);
        }

        private void InitState()
        {
            InitResources();
        }

        /// <summary>
        /// Clears the id and taxonomy caches and the consumer records, and creates a fresh
        /// cancellation source.
        /// </summary>
        private void InitResources()
        {
            forceSrcUpdate = true;
            taxonomyId.Clear();
            sourceSetId.Clear();
            taxonomies.Clear();
            fcCounters.Clear();
            cancellationTokenSource = new CancellationTokenSource();
            cancelToken = CancellationAdapter.ToCancellationToken(cancellationTokenSource.Token);
        }

        /// <summary>
        /// Double-checked: the flag is tested before and after taking the writer lock, so only the
        /// first caller opens the store. A path opens the file with an integrity check, and no path
        /// opens an in-memory store. The operator and its cancellation link are created before the
        /// flag is set.
        /// </summary>
        protected void InitDocStor(CancellationToken ct)
        {
            if (isDocStorInit)
                return;
            ILockInfo? li = null;
            try
            {
                var acquiredLock = this.docStorInitLock.AcquireWriterLock(CancellationAdapter.ToCancellationToken(ct));
                li = acquiredLock;
                if (isDocStorInit)
                    return;
                if (docStorPath != null)
                {
                    Storage.Options options = new Storage.Options();
                    options.AsyncNoJournal = false;
                    options.ExclusiveLock = this.Settings.DbExclusiveLock;
                    docStor = DocStor.OpenWithIntegrityCheckAndReset(docStorPath, options, this.trace, ct);
                }
                else
                {
                    docStor = DocStor.OpenInMemory(this.trace, ct);
                }
                InitDbOperator();
                isDocStorInit = true;
            }
            finally
            {
                this.docStorInitLock.ReleaseLock(li);
            }
        }


        /// <summary>
        /// Registers dstor.Cancel on the loop's token, so StopAsync aborts a storage call that is
        /// running.
        /// </summary>
        protected void InitDbOperator()
        {
            this.dstor = docStor.CreateDbOperator();

            {
                CancellationToken tok = cancellationTokenSource.Token;
                this.dstorCancelReg = tok.Register(this.dstor.Cancel);
            }
        }
        private void CancelOperations()
        {
            this.dstor.Cancel();
        }

        protected abstract DcReceiverSettingsBase Settings { get; }
        /// <summary>
        /// Runs until StopAsync sets stopInvoked. When Consume returns true, the next pass starts
        /// at once, without OnConsumeEnd or a pause; otherwise pending health is merged and the
        /// thread waits. Errors are logged and raised as events, except after a stop, when the loop
        /// ends quietly.
        /// </summary>
        protected virtual void ConsumeLoop()
        {
            while (!stopInvoked)
            {
                try
                {
                    InitDocStor(cancellationTokenSource.Token);
                    if (Consume())
                    {
                        trace.Debug("Closing tables");
                        continue;
                    }
                }
                catch (Exception exa)
                {
                    // A failure after a stop is taken as the result of the cancellation.
                    if (stopInvoked)
                        break;
                    trace.Error(string.Format("Consume failed: {0}", exa));
                    RaiseDcReceiveCommonErrorEvent(SeverityLevel.Error, exa);
                }
                try
                {
                    OnConsumeEnd();
                }
                catch(Exception exa)
                {
                    trace.Error(string.Format("Consume loop end handling failed: {0}", exa));
                    //loop continues
                }
                var lp = ComputeLoopPause();
                trace.Debug(string.Format("Waiting {0} seconds", lp.TotalSeconds));
                // The pause ends early on ResetSources or StopAsync.
                stayOutEvent.WaitForSignal(lp);
            }
            trace.Info("Asking to stop the task finished");
            // stopped is set before the callback runs, so a Start made from inside cb is accepted.
            stopped = true;
            if (stopCb != null)
                stopCb();
        }

        protected abstract bool Consume();

        /// <summary>
        /// Takes the shortest of three intervals. Example: 60 s, 300 s and 30 s give a 30 s pause.
        /// </summary>
        protected virtual TimeSpan ComputeLoopPause()
        {
            var loopSecs = new List<double>();
            loopSecs.Add(ConsumeLoopPause.TotalSeconds);
            loopSecs.Add(Settings.SourceListUpdateInterval.TotalSeconds);
            loopSecs.Add(Settings.EmptySourceReadInterval.TotalSeconds);
            loopSecs.Sort();
            return TimeSpan.FromSeconds(loopSecs[0]);
        }

        /// <summary>
        /// Commits the pending errors: targets without a new error are dropped, the others keep
        /// their earlier time, and the pending record starts empty again.
        /// </summary>
        protected virtual void OnConsumeEnd()
        {
            lock (healthInfoUpdateLock)
            {
                this.healthInfo = this.healthInfo.Update(this.healthInfoUpdate);
                this.healthInfoUpdate = new HealthInfo(ErrorTargetComparer);
            }
        }

        #region Data retrieval

        /// <summary>
        /// Filters by URL start path only.
        /// </summary>
        protected ICollection<ClassifiedDocument<TDocument>> ReadDocuments(string urlStartPath, int lastDocCount, ref string token, Ellavan.Common.SitLib.Utils.ICancellationToken ict)
        {
            return ReadDocuments(new DocumentFilter(urlStartPath, null), lastDocCount, ref token, ict);
        }
        /// <summary>
        /// Same read, with posLost discarded.
        /// </summary>
        protected virtual ICollection<ClassifiedDocument<TDocument>> ReadDocuments(DocumentFilter filter, int lastDocCount, ref string? token, Ellavan.Common.SitLib.Utils.ICancellationToken ict)
        {
            bool ib;
            return ReadDocuments(filter, lastDocCount, ref token, ict, out ib);
        }

        protected ICollection<ClassifiedDocument<TDocument>> ReadDocuments(string urlStartPath, int lastDocCount, ref string? token, Ellavan.Common.SitLib.Utils.ICancellationToken ict, out bool posLost)
        {
            return ReadDocuments(new DocumentFilter(urlStartPath, null), lastDocCount, ref token, ict, out posLost);
        }

        /// <summary>
        /// Reads one page from the service with the paging token, and retries an empty first page
        /// once when lastDocCount is not zero. If the service reports that its index was rebuilt,
        /// the token is reset to null, posLost is set and reading starts over. Cancellation is
        /// checked before each attempt. Example: lastDocCount 5 and two empty reads return the
        /// empty page after the second read.
        /// </summary>
        protected virtual ICollection<ClassifiedDocument<TDocument>> ReadDocuments(DocumentFilter filter, int lastDocCount, ref string? token, Ellavan.Common.SitLib.Utils.ICancellationToken ict, out bool posLost)
        {
            ICollection<ClassifiedDocument<TDocument>> docs = null;
            posLost = false;
            var needsIterations = lastDocCount;
            for (; ; )
            {
                ict.ThrowIfCancellationRequested();
                try
                {
                    var docs2 = ndcs.ReadDocuments(filter, ref token, ict);
                    docs = docs2;
                    if (docs2.Count != 0)
                        break;
                    if (needsIterations != 0)
                    {
                        needsIterations = 0;
                        continue;
                    }
                    break;
                }
                catch (Exception ex2)
                {
                    if (!(ex2 is PageIndexRebuildException) && !(ex2.InnerException is PageIndexRebuildException))
                        throw;
                    trace.Warn(string.Format("Content has been re-indexed for ID {0}/IXDEVO path {1}, restarting", filter.SourceId, filter.UrlStartPath));
                    token = null;
                    posLost = true;
                }
            }
            return docs;
        }

        /// <summary>
        /// Deletes old records under the writer lock, then clears the taxonomy-id cache so ids are
        /// reloaded from the store. Compaction, when the store reports it is needed, takes the
        /// writer lock again as a separate step.
        /// </summary>
        protected virtual void CleanUp(DateTime tsLimit, int limit)
        {
            trace.Info(string.Format("Deleting document and classificaton records older than {0} in batches of {1}", tsLimit.ToLocalTime(), limit));
            ILockInfo? li = null;
            try
            {
                li = resourceLock.AcquireWriterLock(TimeSpan.MaxValue, cancelToken);
                trace.Info("Deleting old data");
                docStor.PerformCleanup(tsLimit, limit, cancellationTokenSource.Token);
                lock (taxonomyId)
                    taxonomyId.Clear();
            }
            finally
            {
                if (li != null)
                    this.resourceLock.ReleaseLock(li);
            }
            trace.Info("Old data deletion finished");
            if (dstor.NeedVacuum(Settings.VacuumRatio))
            {
                trace.Info(string.Format("Database compaction required, ratio {0}", Settings.VacuumRatio));
                li = null;
                try
                {
                    li = resourceLock.AcquireWriterLock(TimeSpan.MaxValue, cancelToken);
                    trace.Info("Compacting database");
                    docStor.PerformVacuum(cancellationTokenSource.Token);
                }
                finally
                {
                    if (li != null)
                        this.resourceLock.ReleaseLock(li);
                }
                trace.Info("Database compaction finished");
            }
        }
        /// <summary>
        /// Deletes data for stored source sets that are no longer among the current ones, then
        /// clears the source-set id cache so ids are reloaded. The sourceSetId lock is held
        /// throughout, so GetSourceSetId waits for the deletion.
        /// </summary>
        protected virtual void CleanUpSourceSets(int limit)
        {
            lock (sourceSetId)
            {
                var toRemove = new List<long>();
                foreach (var ss in dstor.EnumerateSourceSets())
                {
                    if (!sourceSetToSources.ContainsKey(new SourceSet(ss.UrlStartPath)))
                    {
                        toRemove.Add(ss.Id);
                        trace.Info("Deleting data for IXDEVO path \"" + ss.UrlStartPath);
                    }
                }

                if (toRemove.Count > 0)
                {
                    trace.Info("Acquiring lock for data deletion");
                    ILockInfo? li = null;
                    try
                    {
                        var acquiredLock = resourceLock.AcquireWriterLock(TimeSpan.MaxValue, cancelToken);
                        li = acquiredLock;
                        trace.Info("Deleting old data");
                        docStor.PerformCleanup(toRemove, limit, cancellationTokenSource.Token);
                    }
                    finally
                    {
                        if (li != null)
                            this.resourceLock.ReleaseLock(li);
                    }
                    trace.Info("Deletion of old data finished");
                    this.sourceSetId.Clear();
                }
            }
        }
        #endregion Data retrieval

        #region Classification

        /// <summary>
        /// Lazy copy with every timestamp replaced by ts; documents and taxonomy lists are reused.
        /// </summary>
        protected IEnumerable<ClassifiedDocument<TDocument>> ResetTimestamp(IEnumerable<ClassifiedDocument<TDocument>> docs, DateTime ts)
        {
            foreach (var cd in docs)
                yield return new ClassifiedDocument<TDocument>(cd.Doc, cd.TaxList, ts);
        }

        /// <summary>
        /// Fills missing taxonomy names by bit id from the cached list. The service is asked for
        /// taxonomies at most once per enumeration, on the first bit id not found; ids still
        /// unknown after that are logged and left out. A new document is built only when some name
        /// was filled, so a document whose only change is a dropped id comes back as it was.
        /// </summary>
        protected IEnumerable<ClassifiedDocument<TDocument>> FillTaxName(IEnumerable<ClassifiedDocument<TDocument>> docs)
        {
            bool searched = false;
            foreach (var cd in docs)
            {
                List<Taxonomy> ntaxList = new List<Taxonomy>();
                bool updated = false;
                foreach (var tx in cd.TaxList)
                {
                    var namedTaxonomy = tx;
                    if (tx.Name == null)
                    {
                        bool res = TaxonomyName(tx.BitId, out string? name);
                        if (!res && !searched)
                        {
                            UpdateTaxonomies(ndcs.ReadTaxonomies(cancelToken));
                            searched = true;
                            res = TaxonomyName(tx.BitId, out name);
                        }
                        if (res)
                        {
                            updated = true;
                            namedTaxonomy = new Taxonomy(name, tx.BitId);
                        }
                        else
                        {
                            trace.Error(string.Format("Taxonomy ID not found: {0}", tx.BitId));
                            continue; // skip unknown
                        }
                    }
                    ntaxList.Add(namedTaxonomy);
                }
                if (updated)
                    yield return new ClassifiedDocument<TDocument>(cd.Doc, ntaxList, cd.TimeStamp);
                else
                    yield return cd;
            }
        }

        #endregion Classification

        #region Disposal
        protected void CheckDisposed()
        {
            if (this.disposed)
                throw new ObjectDisposedException(null);
        }
        /// <summary>
        /// Disposes the operator before the store it came from, then the cancellation link and
        /// source; calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                if (dstor != null)
                    dstor.Dispose();
                if (docStor != null)
                    docStor.Dispose();
                this.dstorCancelReg.Dispose();
                this.cancellationTokenSource.Dispose();
            }
            this.disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion Disposal

        #region IDcClassification

        /// <summary>
        /// Zero timeout: returns false at once when a writer holds the lock, instead of waiting.
        /// </summary>
        protected bool TryAcquireResourceLock(out ILockInfo? ili)
        {
            ili = null;
            try
            {
                ili = resourceLock.AcquireReaderLock(TimeSpan.Zero, cancelToken);
            }
            catch (TimeoutException)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Takes the reader lock on the caller's thread; when the lock is busy it either throws
        /// BusyException or, per settings, runs the work without the lock. A lock that was taken is
        /// released on the worker when the work ends.
        /// </summary>
        public IAsyncResult BeginClassify(IEnumerable<TDocumentQuery> docList, AsyncCallback? cb, object? state)
        {
            CheckDisposed();

            if (!TryAcquireResourceLock(out ILockInfo? li))
            {
                trace.Error("Can not classify documents - DC Manager is busy");
                li = null;
                if (this.Settings.ThrowBusyException)
                    throw new BusyException();
            }

            return new AsyncRefreshResult(
                ct => ClassificationBlock(() => Classify(docList, li, ct), li),
                () => { trace.Warn("Classify operation has been aborted"); },
                trace,
                cb, state);
        }
        public void EndClassify(IAsyncResult iar)
        {
            var ar = AsyncResultBase<object>.End<AsyncRefreshResult>(iar);
        }

        public void Abort(IAsyncResult iar)
        {
            AsyncResultBase.Abort<AsyncRefreshResult>(iar);
        }

        /// <summary>
        /// Synchronous counterpart used by Refresh, with the same busy handling.
        /// </summary>
        protected void Classify(IEnumerable<TDocumentQuery> docList, CancellationToken ct)
        {
            CheckDisposed();

            if (!TryAcquireResourceLock(out ILockInfo? li))
            {
                trace.Error("Can not classify documents - DC Manager is busy");
                li = null;
                if (this.Settings.ThrowBusyException)
                    throw new BusyException();
            }

            ClassificationBlock(() => Classify(docList, li, ct), li);
        }

        private void ClassificationBlock(Action a, ILockInfo? li)
        {
            try
            {
                a();
            }
            finally
            {
                if (li != null)
                    this.resourceLock.ReleaseLock(li);
            }
        }

        /// <summary>
        /// Opens a separate operator on the store for this call and disposes it afterwards, leaving
        /// the loop's dstor untouched.
        /// </summary>
        private void Classify(IEnumerable<TDocumentQuery> docList, ILockInfo? li, CancellationToken ct)
        {
            InitDocStor(ct);
            using (var s = docStor.CreateDbOperator())
            {
                Classify(s, docList, li, ct);
            }
        }
        /// <summary>
        /// Works through the queries in batches of DocumentSearchBatchSize, each inside one group
        /// operation; the token is wired to the operator's Cancel for the whole call and checked
        /// before each query.
        /// </summary>
        private void Classify(DbOperator dstor, IEnumerable<TDocumentQuery> docList, ILockInfo? li, CancellationToken ct)
        {
            using (var d = ct.Register(dstor.Cancel))
                ApplyToRange(docList, Settings.DocumentSearchBatchSize, batch =>
                {
                    using (dstor.BeginGroupOperation(true))
                    {
                        foreach (var spdoc in batch)
                        {
                            ct.ThrowIfCancellationRequested();
                            Classify(dstor, spdoc);
                        }
                    }
                });
        }

        /// <summary>
        /// Width of the time window used by ClassifyByDocuments; zero unless overridden.
        /// </summary>
        protected virtual TimeSpan GetDocumentQueryTimeRange(TDocumentQuery dq)
        {
            return TimeSpan.Zero;
        }

        protected virtual void Classify(DbOperator dstor, TDocumentQuery spdoc)
        {
            ClassifyByDocuments(dstor, FindDocuments(dstor, spdoc), spdoc);
        }
        /// <summary>
        /// Looser than FindDocumentExact. With a unique id, it prefers documents with that id and
        /// URL, then any document with that id, then documents under the URL without an id. Without
        /// a unique id, it takes every document under the URL.
        /// </summary>
        protected virtual IEnumerable<Document> FindDocuments(DbOperator dstor, TDocumentQuery spdoc)
        {
            var docId = DocumentQueryAdapter.GetDocumentId(spdoc);
            var docUrl = DocumentQueryAdapter.GetDocumentUrl(spdoc);
            var resList = new List<Document>();
            if (docId != null)
            {
                var docList = dstor.FindDocumentByUniqueId(docId);
                foreach (var dStored in docList)
                    if (dstor.FindNameByNameId(dStored.NameId) == docUrl)
                        resList.Add(dStored); 
                if (resList.Count == 0)
                    resList.AddRange(docList);
                if (resList.Count == 0)
                    foreach (var nameId in dstor.FindNameIdByName(docUrl))
                        foreach (var dStored in dstor.FindDocumentByNameId(nameId))
                            if (dStored.UniqueId == null)
                                resList.Add(dStored);
            }
            else
            {
                foreach (var nameId in dstor.FindNameIdByName(docUrl))
                    resList.AddRange(dstor.FindDocumentByNameId(nameId));
            }
            return resList;
        }

        /// <summary>
        /// Collects the classifications of all found documents, newest first, and keeps those at or
        /// before the query time minus half the range, stopping at the first one older than the
        /// query time. With a zero range this keeps every classification stamped exactly at the
        /// query time plus the newest earlier one. Their taxonomies, repeats included, go to
        /// spdoc.Classify.
        /// </summary>
        protected virtual void ClassifyByDocuments(DbOperator dstor, IEnumerable<Document> docList, TDocumentQuery spdoc)
        {
            var cdl = new List<Classification>();
            foreach (var d in docList)
            {
                foreach (var cl in dstor.GetClassifications(d.Id))
                    cdl.Add(cl);
            }
            cdl.Sort(new DtoClassificationTimeComparer());
            var tl = new List<Classification>();
            foreach (var c in cdl)
            {
                if (c.TimeStamp <= spdoc.TimeStamp - TimeSpan.FromTicks(GetDocumentQueryTimeRange(spdoc).Ticks / 2))
                    tl.Add(c);
                if (c.TimeStamp < spdoc.TimeStamp)
                    break;
            }
            var etl = new List<Taxonomy>();
            foreach (var c in tl)
            {
                foreach (var t in dstor.GetTaxonomies(c.Id))
                    etl.Add(new Taxonomy(t.Name, t.BitId));
            }
            spdoc.Classify(etl);
        }

        #endregion IDcClassification

        #region Utilities

        private void InitHandlers()
        {
            // Error-level events are also recorded as pending errors under the common target.
            DcReceiveCommonErrorEvent += (sender, severity, ex) => { if (severity == SeverityLevel.Error) AddError(MakeCommonTarget(), ex); };
        }
        protected static void ApplyToRange<T>(IEnumerable<T> ili, int count, Action<IEnumerable<T>> a)
        {
            ApplyToRange(ili, count, batch => { a(batch); return new T[] { }; });
        }
        /// <summary>
        /// Splits ili into batches of count items and concatenates the results. Example: five items
        /// with count 2 call a with 2, 2 and 1 items. The same list object is cleared after each
        /// call, so a must not keep it. A count of zero gives one batch holding all items.
        /// </summary>
        protected static ICollection<T> ApplyToRange<T>(IEnumerable<T> ili, int count, Func<IEnumerable<T>, ICollection<T>> a)
        {
            List<T> res = new List<T>();
            var list = new List<T>(count);
            foreach (var item in ili)
            {
                list.Add(item);
                if (list.Count == count)
                {
                    res.AddRange(a(list));
                    list.Clear();
                }
            }
            if (list.Count != 0)
                res.AddRange(a(list));
            return res;
        }
        /// <summary>
        /// Set comparison under TaxonomyComparer, so order and repeats are ignored.
        /// </summary>
        protected bool CheckTaxEquals(IEnumerable<Taxonomy> tl1, IEnumerable<Taxonomy> tl2)
        {
            return new HashSet<Taxonomy>(tl1, TaxonomyComparer).SetEquals(tl2);
        }

        /// <summary>
        /// A service without the version interface, or one reporting no version, is accepted;
        /// otherwise versionValidator decides.
        /// </summary>
        protected bool CheckIxdevoVersion(out Version? vers)
        {
            vers = null;
            IIxdevoVersionProvider niv = IxdevoSvcInterfaceConverter.GetInterface<IIxdevoVersionProvider>(ndcs);
            if (niv != null)
                if (niv.IxdevoVersion != null)
                {
                    vers = niv.IxdevoVersion;
                    return versionValidator.IsValid(niv.IxdevoVersion);
                }
            return true;
        }
        /// <summary>
        /// Logs the version when it is known and throws IxdevoVersionException when it is rejected.
        /// </summary>
        protected void CheckIxdevoVersion()
        {
            bool res = CheckIxdevoVersion(out Version? vers);
            if (vers != null)
                trace.Info(string.Format("IXDEVO version: {0}", vers));
            if(!res)
                throw new IxdevoVersionException(vers);
        }
        /// <summary>
        /// Child pages get the same size as document pages; returns false when the service lacks
        /// the paging interface.
        /// </summary>
        protected bool SetReadPageSize()
        {
            IIxdevoPagingSettings? nps = IxdevoSvcInterfaceConverter.GetInterface<IIxdevoPagingSettings>(ndcs);
            if (nps != null)
            {
                nps.DocPageSize = Settings.DocumentReadPageSize;
                nps.ChildDocPageSize = nps.DocPageSize;
                return true;
            }
            return false;
        }

        #endregion Utilities
    }
}
