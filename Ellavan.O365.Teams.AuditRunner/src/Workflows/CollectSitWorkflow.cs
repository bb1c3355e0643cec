/*
 * Runs every SIT collector for one scope item, each on its own thread, and merges their completion
 * codes into one result. On a forced run, Run first asks the change detector whether the item
 * changed and skips it if not. Otherwise it builds the collectors from the context through the
 * injected factory and passes them with a validator to a shared check. Each thread reads an
 * available session date, obtains the session if there is one, and calls Finish in a finally
 * block, folding any exceptions into its own code. Codes are combined into the shared result
 * through a locked action, while the calling thread polls the threads until they end or
 * cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Collector;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    public class CollectSitWorkflow : ISingleItemWorkflow
    {
        private readonly ItemChangedDetector _itemChangedDetector;
        /// <summary>
        /// Factory called once per Run to build the collectors for that item's context; each
        /// returned collector gets its own thread.
        /// </summary>
        private readonly Func<SingleItemCollectorContext, ISitCollector[]> _createCollectors;

        public CollectSitWorkflow(ItemChangedDetector itemChangedDetector, Func<SingleItemCollectorContext, ISitCollector[]> createCollectors)
        {
            this._itemChangedDetector = itemChangedDetector;
            this._createCollectors = createCollectors;
        }

        public bool StoreCompletionResult => false;

        public AuditTaskType AuditTaskType => AuditTaskType.Sit;

        public CompletionCode Run(SingleItemCollectorContext context)
        {
            // Check if SIT was changed prior to a forced scan.
            // If it wasn't there's no need to scan it.
            if (context.IsForcedRun && !_itemChangedDetector.HasChanged(context.ScopeItem.ItemId))
            {
                Logger.Info($"Skipping SITs collect for {context.ScopeItem.Office365Tenant} - item {context.ScopeItem.ItemId} since it wasn't modified" +
                            $" since the last run.");
                // The skip returns the enum's zero value without creating collectors, running the
                // validator or starting threads.
                return default(CompletionCode);
            }

            var healthLog = context.HealthLog;
            // Shared by all collector threads, which write to it only through safelyExecuteAction
            // in their final finally block.
            CompletionCode completionCode = default(CompletionCode);

            var collectors = _createCollectors(context);

            // The validator is disposed as soon as the check returns, before any collector thread
            // starts.
            using (var validator = new SitItemValidator(context))
            {
                WorkflowHelper.RunCheck(validator, collectors);
            }

            var safelyExecuteAction = CommonUtil.GetLockedAction();

            var collectProcessingThreads = new List<Thread>();

            // Start collector processing in new threads
            foreach (var collector in collectors)
            {
                var collectorType = collector.GetType().Name;
                Logger.Info($"Initializing collector {collectorType}");
                // Declared inside the loop, so each thread's local function captures its own code
                // variable rather than one shared by all collectors.
                CompletionCode code = default(CompletionCode);

                void RunCollector(object arg)
                {
                    // Registration happens on the collector thread, so each thread registers a
                    // logger name built from the context's appendix plus the collector name.
                    Logger.Register($"{context.LoggerNameAppendix}{collector.CollectorName}");
                    Logger.Info($"'Force Collect' option is {context.IsForcedRun}");
                    try
                    {
                        // A null date means there is nothing to collect; the collector still
                        // reaches Finish below.
                        DateTime? lastCollectDateTime = collector.GetAvailableSession();

                        if (lastCollectDateTime != null)
                        {
                            Logger.Info("Starting data collection");
                            collector.ObtainSession(lastCollectDateTime.Value);
                        }
                        else
                        {
                            Logger.Info("No data collection needed, skip this task");
                        }
                    }
                    catch (HandledTeamsCollectorException ex)
                    {
                        // We handled this exception and we sent notification about it, no need to rethrow
                        code = ex.ToCompletionCode();
                    }
                    catch (OperationCanceledException)
                    {
                        // The scan was canceled manually, no need to rethrow
                        return;
                    }
                    catch (Exception ex)
                    {
                        WorkflowHelper.NotifyUnexpectedError(ex, Events.CommonErrorEvent, healthLog);
                        code |= CompletionCode.CollectorCommonError;
                    }
                    finally
                    {
                        try
                        {
                            // Finish receives true unless code already carries the
                            // CollectorCommonError flag. An OperationCanceledException that
                            // returned from the catch above still reaches this finally, so Finish
                            // runs with whatever code held at that point.
                            code |= collector.Finish(!((code & CompletionCode.CollectorCommonError) == CompletionCode.CollectorCommonError));
                        }
                        catch (HandledTeamsCollectorException ex)
                        {
                            code |= ex.ToCompletionCode();
                        }
                        catch (OperationCanceledException)
                        {
                            // The scan was canceled manually, no need to rethrow
                        }
                        catch (Exception ex)
                        {
                            WorkflowHelper.NotifyUnexpectedError(ex, Events.CommonWarningEvent, healthLog);
                            // A failure in Finish adds only the warning flag and is reported with
                            // the warning event, not the error event.
                            code |= CompletionCode.CollectorCommonWarning;
                        }
                        finally
                        {
                            // Runs even when Finish throws, so the thread's code, including flags
                            // added by these handlers, is folded into the shared result.
                            safelyExecuteAction(() => completionCode |= code);
                            Logger.Info($"Processing for collector {collectorType} finished with code {code}");
                        }
                    }
                }

                var thread = new Thread(RunCollector)
                {
                    Name = $"AR-{collectorType}"
                };
                thread.Start();
                collectProcessingThreads.Add(thread);
            }

            // Polls with one-second joins so cancellation is noticed within about one pass over
            // the threads; once cancellation is requested the loop stops waiting and returns the
            // codes merged so far, even if threads are still running.
            while (!context.CancellationToken.IsCancellationRequested && collectProcessingThreads.Any(t => t.IsAlive))
            {
                foreach (var collectProcessingThread in collectProcessingThreads)
                {
                    collectProcessingThread.Join(TimeSpan.FromSeconds(1));
                }
            }

            return completionCode;
        }
    }
}
