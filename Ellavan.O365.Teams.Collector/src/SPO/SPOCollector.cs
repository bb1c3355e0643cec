/*
 * Streams SPO activity nodes out of node storages in the working folder and works out a completion
 * code, optionally taken from an SPO status node. GetActivityRecords is a lazy iterator that
 * drains every storage and deletes each one after all its nodes have been yielded. While a
 * background status-waiter thread is running, the iterator keeps rescanning, so storages that
 * appear during the wait are also returned. The waiter thread writes completionCode and
 * ignoreOldEvents, which Finish in the base class reads later. CleanUp removes the leftover .bin
 * files together with the event files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Status;
using Ellavan.O365.Teams.Common.Storages;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.Collector.SPO.Inegration;

namespace Ellavan.O365.Teams.Collector.SPO
{
	public class SPOCollector : SPOCollectorBase, ICollector
		, ICommonCollector
	{
		public SPOCollector(SingleItemCollectorContext context, IStatusManager statusManager
			, string workingFolder)
			: base(context, workingFolder, false)
		{
			this.statusManager = statusManager;
		}

		private readonly IStatusManager statusManager;
		private readonly string collectorName = "Collector.SPO";
		public string CollectorName { get { return collectorName; } }

        /// <summary>
        /// A new updater is built on each call from the current scope item and monitoring plan.
        /// </summary>
        public ActivityUpdater GetActivityUpdater() 
		{
            return new SPOActivityUpdater(context.ScopeItem, context.MonitoringPlanId, context.MonitoringPlanName);
        }

        public bool DumpActivityRecordsIsAllowed()
        {
            return CollectorSettings.Current.ChangesCollectSettings.DumpSPOActivityRecords;
        }

        public IEnumerable<IACNode> GetActivityRecords()
        {
            Thread statusWaiterThread = null;
            // Because this method is an iterator, nothing here runs until the caller starts
            // enumerating. The waiter is disposed when enumeration completes or the enumerator is
            // disposed.
            using (StatusWaiter statusWaiter = new StatusWaiter(statusManager
				, context.ScopeItem.ItemId, context.CancellationToken, false))
            {
                // The waiter thread is started only for a forced run; otherwise the loop makes a
                // single pass over the storages and then reads the completion code.
                if (isForcedRun)
                {
                    statusWaiterThread = StartStatusWaiterThread(statusWaiter);
                }

                while (true)
                {
                    NodeStorageManager storageManager = new NodeStorageManager(Path.Combine(
						workingFolder, Constants.SPOActivityFolder));
                    foreach (INodeStorage storage in storageManager.GetStorages())
                    {
                        foreach (IACNode activityNode in storage)
                        {
                            yield return activityNode;
                        }
                        // A storage is removed only after all its nodes have been yielded, so if
                        // the caller stops early it is not removed.
                        storageManager.RemoveStorage(storage);
                    }

                    if (statusWaiterThread != null)
                    {
                        // Join waits at most 3000 ms, and the loop rescans in either case. After
                        // the thread ends, one more full pass runs before the completion code is
                        // read.
                        if (statusWaiterThread.Join(3000))
                        {
                            statusWaiterThread = null;
                            Logger.Info("SPO event loged succsess!");
                        }
                        continue;
                    }
                    // A code already set by the waiter thread is kept. The waiter's own
                    // CompletionCode is consulted only when no code was set and the setting is on.
                    if (completionCode == CompletionCode.None && CollectorSettings.Current.ChangesCollectSettings.CompletionCodeFromSPOStatusNode)
                    {
                        CompletionCode nodeCompletionCode = statusWaiter.CompletionCode;
                        if (nodeCompletionCode != CompletionCode.None)
                        {
                            completionCode = nodeCompletionCode;
                            Logger.Info(string.Format("Completion code from SPO status node: {0}", completionCode));
                        }
                        else
                        {
                            Logger.Warning("Unknown SPO Status Node");
                        }
                    }
                    statusWaiterThread = null;
                    break;
                }
            }
        }

		public void ActivityRecordBatchIsHandled() { }

		public void CleanUp()
		{
            OnCleanUp(Path.Combine(workingFolder, Constants.SPOActivityFolder), "*.bin");
		}

        private Thread StartStatusWaiterThread(IStatusWaiter waiter)
        {
            var thread = new Thread((_) =>
                {
                    try
                    {
                        TimeSpan spoStatusWaitInterval = CollectorSettings.Current.ChangesCollectSettings.SPOStatusWaitInterval;
                        // Wait receives the configured interval and a 10-second second argument. A
                        // null result leaves completionCode and ignoreOldEvents unchanged.
                        CompletionCode? waitResult = waiter.Wait(spoStatusWaitInterval, TimeSpan.FromSeconds(10));
                        if (waitResult != null)
                        {
							string message = "SPO status was waited.";
							Logger.Info(message);
						
                            //+colloct status from node status
                            if (CollectorSettings.Current.ChangesCollectSettings.CompletionCodeFromSPOStatusNode)
                            {
                                // These fields are shared with the enumerating thread and with
                                // Finish. Setting ignoreOldEvents makes Finish pass the context
                                // creation time to the event handler.
                                completionCode = waitResult.Value;
                                ignoreOldEvents = true;
                                Logger.Info(string.Format("Completion code from SPO status node: {0}"
                                    , this.completionCode));
                            }
                        }
                        else
                        {
                            Logger.Info("SPO status was not waited.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error at wait SPO Status Node", ex);
					}
                });

            thread.Name = "Collector.SPO StatusWaiter for " + context.ScopeItem.Office365Tenant;
            thread.Start();

            return thread;
        }
    }
}
