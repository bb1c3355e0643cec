/*
 * Collects activity records from several collectors in parallel and forwards them to the audit
 * archive. Run first validates the collectors, then starts one thread per collector. Each thread
 * streams records, writes every full batch of ActivityRecordCount records into the AuditCore
 * storage manager, and finally writes all of its records to the emails storage. The threads share
 * both storage managers, the res completion code and a running-thread counter. After every thread
 * has ended, Send reads the stored batches newest first, sends each one and removes it, and stops
 * early when the archive is busy or unavailable.
 */
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Changes.Delivery.AuditCore;
using Ellavan.O365.Teams.Collector;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Properties;
using Ellavan.O365.Teams.Common.Status;
using Ellavan.O365.Teams.Common.Storages;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    public class CollectAndSendToAuditCoreWorkflow : ISingleItemWorkflow
    {
        /// <summary>
        /// Each factory receives the run context; Run calls createCollectors and each storage
        /// factory once.
        /// </summary>
        private readonly Func<SingleItemCollectorContext, ICollector[]> createCollectors;
        private readonly Func<SingleItemCollectorContext, INodeStorageManager> createAuditCoreStorageManager;
        private readonly Func<SingleItemCollectorContext, INodeStorageManager> createEmailsStorageManager;
        /// <summary>
        /// ActivityRecordCount is the batch size used by the collector threads, and the settings
        /// are passed to every ActivityRecordsSender.
        /// </summary>
        private readonly AuditArchiveSettings auditArchiveSettings;

        public CollectAndSendToAuditCoreWorkflow(Func<SingleItemCollectorContext, ICollector[]> createCollectors, 
            Func<SingleItemCollectorContext, INodeStorageManager> createAuditCoreStorageManager,
            Func<SingleItemCollectorContext, INodeStorageManager> createEmailsStorageManager,
            AuditArchiveSettings auditArchiveSettings)
        {
            this.createCollectors = createCollectors;
            this.createAuditCoreStorageManager = createAuditCoreStorageManager;
            this.createEmailsStorageManager = createEmailsStorageManager;
            this.auditArchiveSettings = auditArchiveSettings;
        }

        public bool StoreCompletionResult => true;

        public AuditTaskType AuditTaskType => AuditTaskType.Sit;

        public CompletionCode Run(SingleItemCollectorContext context)
        {
            StatusUpdater statusUpdater = context.StatusUpdater;
            IHealthLog healthLog = context.HealthLog;

            CompletionCode res = default;

            var collectors = createCollectors(context);
            // The validator is disposed right after RunCheck, before any collector thread starts.
            using (var isc = new ChangesItemValidator(context)) 
                WorkflowHelper.RunCheck(isc, collectors);

            var storageManager = createAuditCoreStorageManager(context);
            var activityRecordsStorage = createEmailsStorageManager(context);
            var lockedAction = CommonUtil.GetLockedAction();
            var threads = new List<Thread>();
            // Starts at the collector count and is decremented once per thread, in its innermost
            // finally.
            int runningThreads = collectors.Length;
            foreach (var collector in collectors)
            {
                // Each thread keeps its own code and merges it into res only when the thread ends.
                CompletionCode collectorCompletionCode = default;
                string collectorName = collector.GetType().Name;

                Logger.Info($"Starting forced data collecting performed by {collectorName}...");

                // The lambda captures collector, collectorName and collectorCompletionCode from
                // this iteration, since foreach declares a fresh variable on each pass.
                var collectorThread = new Thread(arg =>
                {
                    // Declared outside the try so that the catch and finally blocks can tell
                    // whether any batch was already handed to storage.
                    int batchesCount = default;
                    try
                    {
                        string logAppendix = $"{context.LoggerNameAppendix}_{collector.CollectorName}";
                        Logger.Register(logAppendix);
                        Logger.Info($"Forced run: {context.IsForcedRun}");

                        // batchSize must be positive, because it is the divisor in both modulo
                        // checks below.
                        int batchSize = auditArchiveSettings.ActivityRecordCount;

                        bool dump = Logger.IsEnabledForDebug() && collector.DumpActivityRecordsIsAllowed();

                        ActivityUpdater updater = collector.GetActivityUpdater();
                        var nodesToSave = new List<IACNode>();

                        // Cancellation during enumeration only stops collecting; the records
                        // gathered so far are still flushed and saved below.
                        try
                        {
                            foreach (var activityRecord in collector.GetActivityRecords())
                            {
                                if (dump)
                                {
                                    Logger.Debug("Dump activity record of " + collector.GetType().Name + "->" + activityRecord.ToStringPresentation(true));
                                }

                                updater.Update(activityRecord);                                    
                                nodesToSave.Add(activityRecord);

                                // nodesToSave is never cleared, so this fires each time the list
                                // grows by another batchSize records, and Skip picks only the
                                // newest batch. With batchSize 100, records 1–100 are sent at
                                // count 100 and records 101–200 at count 200.
                                if (nodesToSave.Count % batchSize == 0)
                                {
                                    Logger.Info($"Sending {batchSize} adaptive cards");
                                    storageManager.BuildStorage(nodesToSave.Skip(nodesToSave.Count - batchSize));
                                    collector.ActivityRecordBatchIsHandled();
                                    batchesCount++;
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }

                        // Flushes the partial tail: 250 records with batchSize 100 leave 50, taken
                        // from the end of the list.
                        int recordsLeft = nodesToSave.Count % batchSize;
                        if (recordsLeft > 0)
                        {
                            Logger.Info($"Sending {recordsLeft} adaptive cards");
                            storageManager.BuildStorage(nodesToSave.Skip(nodesToSave.Count - recordsLeft));
                            collector.ActivityRecordBatchIsHandled();
                            batchesCount++;
                        }

                        if (nodesToSave.Any())
                        {
                            Logger.Info($"{collectorName} finished. {nodesToSave.Count} CommonActivityRecord(s) have been collected. Collector sent {batchesCount} batches(s)");
                            Logger.Info($"Saving {nodesToSave.Count} CommonActivityRecord(s) to Emails storage");
                            // The emails storage gets the whole list in one call, after all
                            // batches have gone to the AuditCore storage.
                            activityRecordsStorage.BuildStorage(nodesToSave);
                        }
                        else
                        {
                            Logger.Info(collectorName + " has not collected any items");
                        }

                        nodesToSave.ForEach(r => r.Dispose()); //dispose after sent and written successfully            

                        collectorCompletionCode |= CompletionCode.Success;
                    }
                    catch (TeamsCollectorException)
                    {
                        // Assigns rather than ORs: a collector failure becomes Warning if at least
                        // one batch was stored, and Error otherwise.
                        collectorCompletionCode = batchesCount > 0 
                            ? CompletionCode.Warning 
                            : CompletionCode.Error;
                    }
                    catch (HandledTeamsCollectorException e)
                    {
                        collectorCompletionCode |= e.ToCompletionCode();
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        WorkflowHelper.NotifyUnexpectedError(e, Events.CommonErrorEvent, healthLog);
                        collectorCompletionCode |= CompletionCode.Error;
                    }
                    finally
                    {
                        try
                        {
                            // Finish gets true when some batch was stored or no Error flag is set
                            // yet. Its returned code is ORed in, and its own unexpected failures
                            // count only as warnings.
                            collectorCompletionCode |= collector.Finish(batchesCount > 0 || (collectorCompletionCode & CompletionCode.Error) != CompletionCode.Error);
                        }
                        catch (HandledTeamsCollectorException e)
                        {
                            collectorCompletionCode |= e.ToCompletionCode();
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception e)
                        {
                            WorkflowHelper.NotifyUnexpectedError(e, Events.CommonWarningEvent, healthLog);
                            collectorCompletionCode |= CompletionCode.Warning;
                        }
                        finally
                        {
                            // The last thread to finish disposes the shared emails storage manager.
                            if (Interlocked.Decrement(ref runningThreads) == 0)
                                activityRecordsStorage.Dispose();
                            // res is shared by all threads, so the merge goes through the
                            // lockedAction wrapper from CommonUtil.GetLockedAction.
                            lockedAction(() =>
                            {
                                res |= collectorCompletionCode;
                            });
                            Logger.Info($"Forced data collecting performed by {collectorName} finished with code {collectorCompletionCode}");
                        }
                    }
                });

                collectorThread.Name = $"Submitting collector {collectorName}";
                collectorThread.Start();
                threads.Add(collectorThread);
            }
            
            // The loop polls each thread with a one-second join so cancellation is noticed early;
            // all threads are then awaited before sending.
            while (!context.CancellationToken.IsCancellationRequested && threads.Any(t => t.IsAlive))
            {
                foreach (Thread t in threads)
                {
                    t.Join(TimeSpan.FromSeconds(1));
                }
            }
            threads.ForEach(t => t.Join());

            try
            {
                statusUpdater.NotifyIsAlive();
                res |= Send(storageManager, healthLog, context.CancellationToken);
            }
            finally
            {
                // storageManager is disposed whether Send returns or throws; exceptions other than
                // TeamsCollectorException propagate out of Send to the caller.
                storageManager.Dispose();
            }
            return res;
        }

        /// <summary>
        /// Returns Success unless a storage fails to send: an archive-busy failure adds Warning and
        /// any other adds Error. counter tracks only the nodes actually sent, and the finally logs
        /// it even if an exception escapes.
        /// </summary>
        private CompletionCode Send(INodeStorageManager storageManager, IHealthLog healthLog, CancellationToken ct)
        {
            var result = CompletionCode.Success;
            int counter = 0;
            try
            {                
                // Storages are sent newest first by CreationDate.
                foreach (var storage in storageManager.GetStorages().OrderByDescending(s => s.CreationDate))
                {
                    try
                    {
                        List<IACNode> acNodes = storage.ToList();
                        new ActivityRecordsSender(auditArchiveSettings, ct).Send(acNodes);
                        // Nodes are disposed only after a successful send.
                        acNodes.ForEach(n => n.Dispose());
                        counter += acNodes.Count;
                    }
                    catch (TeamsCollectorException e)
                    {
                        Logger.Error($"Unable to send changes saved at {storage.CreationDate}. {e.Message}");

                        if (e.Annotation == ActivityRecordsSender.AUDIT_ARCHIVE_BUSY)
                        {
                            healthLog.WriteEvent(Events.CommonWarningEvent(Resources.UnableToStoreChangesToAuditArchive.AsFormat(e.Message)));
                            result |= CompletionCode.Warning;
                        }
                        else
                        {
                            healthLog.WriteEvent(Events.CommonErrorEvent(Resources.UnableToStoreChangesToAuditArchive.AsFormat(e.Message)));
                            result |= CompletionCode.Error;
                        }

                        // A busy or unavailable archive ends the loop before RemoveStorage, so the
                        // failed storage and all older ones stay in the manager. Other send errors
                        // fall through, and that storage is removed.
                        if (e.Annotation == ActivityRecordsSender.AUDIT_ARCHIVE_BUSY || e.Annotation == ActivityRecordsSender.AUDIT_ARCHIVE_UNAVAILABLE)
                        {
                            break;
                        }
                    }
                    storageManager.RemoveStorage(storage);
                }
            }
            finally
            {
                Logger.Info($"{counter} change(s) have been sent to AuditCore Integration service");
            }
            return result;
        }
    }
}
