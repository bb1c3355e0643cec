/*
 * Collects event logs from every domain controller of one domain, one domain at a time, by holding
 * a named mutex built from the domain name. StartDump takes the mutex, loads saved per-DC copy
 * statistics and starts an init thread that resolves the domain controllers, builds cloned options
 * for each one and drives their DcCollector runs on a bounded thread pool. WaitCollect joins that
 * thread and then saves timestamps and statistics, and Dispose releases the mutex. So callers must
 * use StartDump, then WaitCollect, then Dispose. m_lock guards the statistics that the init thread
 * and the caller's thread both touch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services.Threading.Extensions;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.AgentsHelper;
using Ellavan.ADA.Common.Properties;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Logging;

namespace Ellavan.ADA.Common.EventCollector
{
    public class DomainEventLogCollector2 : IDisposable
    {
#pragma warning disable CA2214
        private readonly AccountInfo m_accountInfo;
        /// <summary>
        /// Guards m_dcStats and m_dcStatsCollector, which StartDump, the init thread and
        /// WaitCollect all read or replace.
        /// </summary>
        private readonly object m_lock = new object();
#pragma warning restore CA2214
        private readonly ILogger m_logger;
        private readonly DcOptionsContainer m_options;
        /// <summary>
        /// Null unless SaveStatistic is on; WaitCollect relies on that to skip saving.
        /// </summary>
        private StatisticsStore m_dcStatsCollector;
        /// <summary>
        /// Per-DC accumulated copy statistics keyed by DC name, ignoring case; null when statistics
        /// are off, which makes AddCollectStatistic a no-op.
        /// </summary>
        private Dictionary<string, DcFileCopyStats> m_dcStats;
        private Mutex m_domainMutex;
        private IOmitContainer m_errorsContainer;
        private Thread m_initThread;
        private readonly ICancellationTokenSource m_cancellongTokenSource;
        private string m_path;
        private string m_dns_name;
        private string m_dn_name;
        private TimestampLedger m_timestampManager;
        private IEventCollectorStubFactory m_nativeCollectorFactory;
        private readonly string m_sid;
        private Func<string, IReadOnlyCollection<string>> m_dcResolver;
        private IThreadPool m_threadPool;
        /// <exception cref="ADClientException" />
        /// <exception cref="CommandException" />
        public DomainEventLogCollector2(DcOptionsContainer options, IEventCollectorStubFactory nativeCollectorFactory, ILogger logger, Func<string, IReadOnlyCollection<string>> dcResolverFunc, string itemName = null, AccountInfo accountInfo = null, ICancellationTokenSource forceCancelToken = null)
        {
            m_logger = logger;
            m_options = options;
            m_nativeCollectorFactory = nativeCollectorFactory;
            m_dcResolver = dcResolverFunc;
            m_sid = itemName;
            m_cancellongTokenSource = forceCancelToken;
            m_accountInfo = accountInfo;
        }
        /// <summary>
        /// Identifier passed to collectors and log records: the item name when given, otherwise the
        /// lowercased DNS name set by StartDump, so it is null until StartDump has run.
        /// </summary>
        private string Sid => !string.IsNullOrEmpty(m_sid) ? m_sid : m_dns_name;

        /// <exception cref="IOException" />
        public void StartDump(string savepath, string DNS_name, string DN_name)
        {
            // Trimming and lowercasing makes " Corp.Example " and "corp.example" map to the same
            // mutex name and the same stored domain name.
            DNS_name = DNS_name.Trim().ToLower();
            m_domainMutex = SynchronizationHelper.CreateAllowEveryoneMutex(SynchronizationHelper.CreateGlobalWaitHandleName("DomainEventLogCollector_" + DNS_name));
            // Blocks until no other holder of this domain's mutex is running, so one domain is
            // collected by one collector at a time.
            WaitDomainCollect(m_domainMutex, DNS_name);
            m_path = savepath;
            m_dns_name = DNS_name;
            m_dn_name = DN_name;

            if (m_options.CollectOptions.SaveStatistic)
            {
                lock (m_lock)
                {
                    m_dcStatsCollector = new StatisticsStore(m_path);
                    // When saved statistics load, duplicate DC entries are collapsed to the newest
                    // one; otherwise collection starts from an empty, case-insensitive map.
                    if (m_dcStatsCollector.LoadStats(out List<DcFileCopyStats> stats))
                    {
                        m_dcStats = DupeToDictionryAndCorrectTime(stats);
                    }
                    else
                    {
                        m_dcStats = new Dictionary<string, DcFileCopyStats>(StringComparer.OrdinalIgnoreCase);
                    }
                }
            }
            
            // All discovery and collection runs on this thread so StartDump returns at once;
            // WaitCollect joins it. Any exception is logged through HandleException rather than
            // escaping the thread.
            m_initThread = new Thread(() =>
                                          {
                                              try
                                              {
                                                  var dcs = m_dcResolver(m_dns_name);
                                                  var skippedDomainControllers = new StringBuilder();

                                                  // Try to load omits.
                                                  var omitPath = FileFolderOperations.GetDataFolderForManagedObject(eSessionProvider.espADCR,
                                                                                                                   EllaVanFolders.OmitLists,
                                                                                                                   m_dns_name);

                                                  // Read once here to decide, for every DC, whether
                                                  // warnings are suppressed.
                                                  var skipOnError = ADSnapshot.GetRegValIgnoreAuditCheckResultError();
                                                  
                                                  var domainControllersHandleContainers = new List<DcOptionsContainer>();
                                                  
                                                  foreach (string dc in dcs)
                                                  {
                                                      var dcAgentSetting = AgentIniFile.GetAgentSetting(dc, m_options.CollectOptions.UseAgent);
                                                      
                                                      // Skip adds the DC to the list that is reported at
                                                      // the end, while SkipSilent drops it with only a
                                                      // trace line.
                                                      if (dcAgentSetting.SkipOption == SkipOption.Skip)
                                                      {
                                                          Trace.TraceInformation(Properties.Resources.STR_SKIPPING_DC);
                                                          
                                                          if (skippedDomainControllers.Length > 0)
                                                              skippedDomainControllers.Append(',');
                                                          
                                                          skippedDomainControllers.Append(dc);
                                                          continue;
                                                      }

                                                      if (dcAgentSetting.SkipOption == SkipOption.SkipSilent)
                                                      {
                                                          Trace.TraceInformation(Properties.Resources.STR_SKIPPING_DC_SILENT);
                                                          continue;
                                                      }
                                                      
                                                      // Each DC gets its own copy of the options, so
                                                      // setting the name, agent use, omit path and warning
                                                      // suppression does not change the shared m_options.
                                                      var handleContainer = m_options.Clone();
                                                      
                                                      handleContainer.CollectOptions.Name = dc;
                                                      handleContainer.CollectOptions.UseAgent = dcAgentSetting.UseAgent;
                                                      handleContainer.CollectOptions.OmitPath = omitPath;
                                                      handleContainer.ReportingOptions.SuppressWarnings = skipOnError || dcAgentSetting.SuppressWarning;

                                                      domainControllersHandleContainers.Add(handleContainer);
                                                  }
                                                  
                                                  // Collection runs inside the impersonation context;
                                                  // the finally block disposes it even when
                                                  // InitiateCollectingThreads throws, and a null
                                                  // context is allowed.
                                                  var impersonationContext = ImpersonatorSingleton.Instance.ImpersonateContext();
                                                  try
                                                  {
                                                      InitiateCollectingThreads(domainControllersHandleContainers);
                                                  }
                                                  finally
                                                  {
                                                      impersonationContext?.Dispose();
                                                  }
                                                  
                                                  if (skippedDomainControllers.Length > 0)
                                                  {
                                                      // With dc1 and dc2 skipped, the message reads
                                                      // "DC(s): dc1,dc2 " followed by the resource text.
                                                      string skippedDomainControllersMsg = $"DC(s): {skippedDomainControllers} {Properties.Resources.STR_DCS_SKIPPED}";

                                                      Trace.TraceInformation(Properties.Resources.STR_DCS_NOT_USED, skippedDomainControllersMsg, m_dn_name);

                                                      // The registry value is read again here; when set,
                                                      // the skipped list is only traced and not written to
                                                      // the system log.
                                                      if(!ADSnapshot.GetRegValIgnoreAuditCheckResultError())
                                                        WriteSystemLog(skippedDomainControllersMsg);
                                                  }
                                              }
                                              catch (Exception e)
                                              {
                                                  HandleException(e);
                                              }
                                          });

            m_initThread.Start();
        }

        /// <summary>
        /// Drives every DC collector through three phases: runs until each has had errors, repeated
        /// runs until each reports a successful last run, and a final timestamp pass. Collectors
        /// signal their copy-complete event when a run ends; this thread polls those events every
        /// 100 ms and requeues the chosen collector on the pool. Statistics are merged after each
        /// finished run. Exceptions are logged and the method still traces completion.
        /// </summary>
        private void InitiateCollectingThreads(IReadOnlyCollection<DcOptionsContainer> domainControllersHandleContainers)
        {
            if (m_options.ReportingOptions.UseHighTraceLevel)
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_START_STUBS_INIT);

            try
            {
                // One ledger is shared by all DC collectors of this domain; WaitCollect later
                // saves it.
                m_timestampManager = new TimestampLedger(m_options.ReportingOptions.UseHighTraceLevel);
                var dcHandles = new List<DcCollector>();

                if (m_options.ReportingOptions.UseHighTraceLevel)
                    Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_START_STUBS_CREATE);

                if (m_options.ReportingOptions.UseHighTraceLevel)
                    Trace.TraceInformation(ResourceStrings.GetString(-1403091083));

                // The pool never has more workers than DCs or the configured limit; with 10 DCs
                // and a limit of 4, four run at once.
                m_threadPool = SmartThreadPool.CreateThreadPool(Math.Min(domainControllersHandleContainers.Count, m_options.CollectOptions.MaxDomainControllersAsync), ApartmentState.MTA);
                
                foreach (DcOptionsContainer options in domainControllersHandleContainers)
                {
                    // A cancel request stops creating further collectors; ones already started
                    // keep going into the loops below.
                    if (m_cancellongTokenSource != null && m_cancellongTokenSource.Token.IsCancellationRequested)
                        break;
                    
                    string dc = options.CollectOptions.Name;
                    Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_INIT + dc);
                    
                    // The error-code container is created once and shared by all collectors, and
                    // only when smart error reporting is on for that DC.
                    var dcHandle =
                        new DcCollector(m_dns_name,
                                        dc, 
                                        m_path,
                                        m_timestampManager, 
                                        options, 
                                        options.ReportingOptions.UseSmartErrorReporting ? LoadErrorContainer() : null, 
                                        m_nativeCollectorFactory, 
                                        m_logger, 
                                        Sid, 
                                        m_accountInfo);
                    // A collector whose StartCollection throws is traced and left out of
                    // dcHandles, so the loops never wait on it.
                    try
                    {
                        dcHandle.StartCollection();
                        dcHandles.Add(dcHandle);
                        m_threadPool.QueueUserWorkItem(() => dcHandle.CollectWithImpersonation());
                    }
                    catch (Exception e)
                    {
                        Trace.TraceInformation("Failed to start collection: " + e);
                    }
                }
                
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_STARTED_STUBS_WAIT);

                // Cancellation is checked on every pass; when no collector has a signaled copy
                // event, the loop sleeps 100 ms and polls again.
                while (dcHandles.Any(handler => !handler.GetHadErrors()))
                {
                    if ((m_cancellongTokenSource != null) && m_cancellongTokenSource.Token.IsCancellationRequested)
                        break;

                    // Picks the finished collector with the lowest progress value, so slower DCs
                    // are requeued first.
                    DcCollector readyDcHandler = GetMostFaster(dcHandles);

                    if (readyDcHandler == null)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    
                    Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_STUB_TIMESTAMPS_INITED,
                                           readyDcHandler.GetDcName(), readyDcHandler.GetProgress());
                    
                    // Resetting before requeueing stops GetMostFaster from choosing the same
                    // collector again until its next run signals.
                    readyDcHandler.GetCopyCompleteEvent().Reset();
                    AddCollectStatistic(readyDcHandler);
                    
                    // A restart happens only with agent use, when the last run had errors yet
                    // succeeded, collection is not run-once, and the restart count stored in the
                    // status code is below RestartCountLimit.
                    if(m_options.CollectOptions.UseAgent && readyDcHandler.GetHadErrors() && readyDcHandler.GetLastRunSucceeded() && !m_options.CollectOptions.CollectOnce && (readyDcHandler.GetStatusCode() < m_options.CollectOptions.RestartCountLimit))
                    {
                        // With CollectEventsDelay 60000 and a start 20000 ms ago, the thread
                        // sleeps 40000 ms before restarting.
                        var timeToWait = WaitDelay(readyDcHandler.GetCollectionStartTime(), m_options.CollectOptions.CollectEventsDelay);

                        if (timeToWait > 0)
                        {
                            Trace.TraceInformation(Properties.Resources.STR_DC_COLLECT_INIT_TIMEOUT_FOR_RESTART, readyDcHandler.GetDcName(), timeToWait);
                            Thread.Sleep(timeToWait);
                        }
                        
                        try
                        {
                            readyDcHandler.StartCollection();
                            // The status code is used as a restart counter: each successful
                            // restart adds one, checked against RestartCountLimit above.
                            readyDcHandler.SetStatusCode(readyDcHandler.GetStatusCode() + 1);
                        }
                        catch (Exception e)
                        {
                            Trace.TraceInformation(Properties.Resources.STR_ERROR_RESTARTING_COLLECTION + e);
                            // A DC whose restart fails is removed by name, ignoring case, so
                            // neither loop waits on it again.
                            dcHandles.RemoveAll(h => string.Compare(h.GetDcName(), readyDcHandler.GetDcName(), StringComparison.OrdinalIgnoreCase) == 0);
                            continue;
                        }
                    }
                    
                    // Clearing the flag before requeueing makes the second loop treat this DC as
                    // unfinished until a run sets it again.
                    readyDcHandler.SetLastRunSucceeded(false);
                    m_threadPool.QueueUserWorkItem(CollectInitialEvents, readyDcHandler);
                }

                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_STARTING_REGULAR_COLLECT);
                   
                // Keeps requeueing finished collectors whose last run did not succeed, until every
                // remaining collector reports success or cancellation is requested.
                while (dcHandles.Any(x => !x.GetLastRunSucceeded()))
                {
                    if ((m_cancellongTokenSource != null) && m_cancellongTokenSource.Token.IsCancellationRequested)
                        break;

                    var readyStub = GetMostFaster(dcHandles);
                    if (readyStub == null)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    Trace.TraceInformation(Properties.Resources.STR_COLLECT_STARTED_FOR_ALREADY_INIT_DC, readyStub.GetDcName(), readyStub.GetProgress(), readyStub.GetLastRunSucceeded());
                    readyStub.GetCopyCompleteEvent().Reset();
                    AddCollectStatistic(readyStub);

                    if (!readyStub.GetLastRunSucceeded())
                    {
                        Trace.TraceInformation(ResourceStrings.GetString(-1403092709), readyStub.GetDcName(), readyStub.GetProgress(), readyStub.GetLastRunSucceeded());
                        m_threadPool.QueueUserWorkItem(CollectInitialEvents, readyStub);
                    }
                }

                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_STARTED_WAIT_END);

                // Takes any statistics left from the last runs before the timestamp pass.
                dcHandles?.ForEach(AddCollectStatistic);

                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_STOPPING_STUBS);

                // Each iteration's loop variable is captured separately, so every queued item
                // collects timestamps for its own DC.
                foreach (DcCollector readyStub in dcHandles)
                    m_threadPool.QueueUserWorkItem(() => readyStub.CollectTimestampsWithImpersonation());

                foreach (DcCollector readyStub in dcHandles)
                {
                    // Blocks until every collector has signaled the end of its timestamp pass, so
                    // statistics taken afterwards are complete.
                    readyStub.GetTimestampsCompleteEvent().WaitOne();
                }

                dcHandles?.ForEach(AddCollectStatistic);

                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_ALL_STUBS_STOPPED);
            }

            catch (Exception e)
            {
                HandleException(e);
            }

            Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_COMPLETED);
        }

        /// <summary>
        /// Traces the full exception, then writes only its message to the system log, with the
        /// warning and error prefix strings stripped.
        /// </summary>
        private void HandleException(Exception e)
        {
            Trace.TraceError(string.Format(Properties.Resources.STR_COLLECTOR_ERR, e));
            WriteSystemLog(e.Message.Replace(Properties.Resources.STR_WARNING_PREFIX, string.Empty).Replace(Properties.Resources.STR_ERROR_PREFIX, string.Empty)); 
        }
        
        /// <summary>
        /// Returns null for an empty list or when no copy-complete event is signaled. WaitOne(0)
        /// only tests the event without blocking. With signaled collectors at progress 30 and 12,
        /// the one at 12 is returned; on a tie the earlier one in the list wins.
        /// </summary>
        private DcCollector GetMostFaster(List<DcCollector> handles)
        {
            if(!CollectionHelpers.HasItems(handles))
                return null;
            
            float TotalMs = float.MaxValue;
            DcCollector result = null; 

            for (int i = 0; i < handles.Count; i++)
            {
                if (handles[i].GetCopyCompleteEvent().WaitOne(0))
                {
                    if (handles[i].GetProgress() < TotalMs)
                    {
                        TotalMs = handles[i].GetProgress();
                        result = handles[i];
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Runs on a pool thread. The delay comes from CopyEventsDelay with agent use and
        /// CollectEventsDelay without it. When the last operation read zero entries, it waits until
        /// that delay has passed since the last collection, then collects again.
        /// </summary>
        private void CollectInitialEvents(DcCollector stub)
        {
            ulong entry;
            DateTime lastCollect;
            if (stub.TryGetLastOperation(out entry, out lastCollect))
            {
                // entry is unsigned, so this holds only when it is zero.
                if (entry <= 0)
                {
                    int timeToWait = WaitDelay(lastCollect, m_options.CollectOptions.UseAgent ? m_options.CollectOptions.CopyEventsDelay : m_options.CollectOptions.CollectEventsDelay);

                    if (timeToWait > 0)
                    {
                        Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_WAITING_STUB_BEGINS_COLLECT, stub.GetDcName(), timeToWait);
                        Thread.Sleep(timeToWait);
                    }
                }
            }

            stub.CollectWithImpersonation();
        }

        /// <exception cref="IOException" />
        /// <exception cref="AbandonedMutexException" />
        private void WaitDomainCollect(Mutex mutex, string domain)
        {
            try
            {
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_WAIT_END_DOM, domain);
                mutex.WaitOne();
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_STARTED, domain);
            }
            catch (AbandonedMutexException)
            {
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_NO_RUNNING_JOBS);
                return;
            }
        }

        /// <summary>
        /// Releases and closes the domain mutex only if StartDump created it, and clears the field
        /// so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_domainMutex != null)
            {
                m_domainMutex.ReleaseMutex();
                m_domainMutex.Close();
                m_domainMutex = null;

                Trace.TraceInformation(Properties.Resources.STR_DOMAIN_W_001, m_dns_name);
            }
        }
        
        /// <summary>
        /// Creates the domain's error-code container on first use and returns the same instance
        /// afterwards; it is called only from the init thread.
        /// </summary>
        private IOmitContainer LoadErrorContainer()
        {
            if (m_errorsContainer == null)
                m_errorsContainer = new ListContainersLoader(m_dns_name, null).ErrorCodesContainer();
            return m_errorsContainer;
        }

        /// <exception cref="ThreadAbortException" />
        /// <exception cref="ThreadStateException" />
        public void WaitCollect(string timestamp_file)
        {
            if (m_options.ReportingOptions.UseHighTraceLevel)
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_WAIT_JOBS_END);

            m_initThread.Join();

            if (m_options.ReportingOptions.UseHighTraceLevel)
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_DOM_JOBS_COMPLETED);
            
            if (m_options.CollectOptions.CollectTimestamps)
            {
                if (m_options.ReportingOptions.UseHighTraceLevel)
                    Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_SAVING_TIMESTAMPS);

                // Skipped when InitiateCollectingThreads did not get far enough to create the
                // timestamp ledger.
                m_timestampManager?.SaveAndPack(timestamp_file);
            }

            lock (m_lock)
                m_dcStatsCollector?.SaveStats(m_dcStats.Values.ToList());
            
            if (m_options.ReportingOptions.UseHighTraceLevel)
                Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_SAVING_HANDLER_STATISTIC);
        }

        /// <summary>
        /// Always traces the message; writes an error record for the domain only when a logger was
        /// supplied.
        /// </summary>
        private void WriteSystemLog(string msg)
        {
            Trace.TraceInformation(Properties.Resources.STR_COLLECTOR_DOM_ERR_002, msg, m_dns_name);
            
            if(m_logger == null)
                return;

            // The init thread and handlers can report through the same logger, so writes to it are
            // serialized on the logger object.
            lock (m_logger)
            {
                m_logger.LogRecord(new ServiceRecord(String.Intern(Properties.Resources.STR_COLLECT_EVENTS_FROM + m_dns_name + Properties.Resources.STR_COLLECTOR_DOM_LOG_MSG + msg), Sid, Status.Error, ProductModule.SecurityLogEventCollection.ToString(), ChangeProviderType.Common.ToString()));
            }
        }

        /// <summary>
        /// Takes the collector's pending copy statistics and merges them under m_lock into the
        /// per-DC totals with the + operator, or adds them as a new entry. It does nothing when the
        /// collector is null, has no statistics, or statistics are off.
        /// </summary>
        private void AddCollectStatistic(DcCollector stub)
        {
            DcFileCopyStats stat = null;
            stub?.TakeCopyStats(out stat);

            if(stat == null)
                return;

            lock (m_lock)
            {
                if (m_dcStats == null)
                    return;
                
                if(m_dcStats.ContainsKey(stat.DcName))
                    m_dcStats[stat.DcName] = m_dcStats[stat.DcName] + stat;
                else
                    m_dcStats.Add(stat.DcName, stat);
            }
        }

        /// <summary>
        /// Returns the milliseconds still left until delay has passed since time, or 0 once it has.
        /// With delay 5000 and 1200 ms elapsed, it returns 3800; with 7000 ms elapsed it returns 0.
        /// </summary>
        private int WaitDelay(DateTime time, int delay)
        {
            var checkpointTimeMs = (DateTime.Now - time).TotalMilliseconds; 
            return !(checkpointTimeMs < (double)delay) ? 0 : (int)(delay - checkpointTimeMs);
        }

        /// <summary>
        /// Builds a case-insensitive map with one entry per DC name, keeping the entry with the
        /// latest LastOperationTime. On equal times the first one seen is kept, so "DC1" and "dc1"
        /// merge into one entry.
        /// </summary>
        private Dictionary<string, DcFileCopyStats> DupeToDictionryAndCorrectTime(IList<DcFileCopyStats> stats)
        {
            var result = new Dictionary<string, DcFileCopyStats>(StringComparer.OrdinalIgnoreCase);
            foreach (DcFileCopyStats stat in stats)
            {
                if (result.TryGetValue(stat.DcName, out DcFileCopyStats oldStat))
                {
                    if (stat.LastOperationTime > oldStat.LastOperationTime)
                        result[stat.DcName] = stat;
                }
                else
                {
                    result.Add(stat.DcName, stat);
                }
            }
            return result;
        }
    }
}
