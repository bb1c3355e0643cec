/*
 * Pulls mailbox audit log records from Exchange over one PowerShell connection per thread and
 * hands them to EventQueue. Collect(object) drains the shared MailboxQueue and sends each mailbox,
 * then its archive, down one of two ProcessMailboxSequence paths. The path depends on whether a
 * start date and a last collected event identity are set. Both paths page backwards in time: fetch
 * a window, queue events not seen before, then fetch again ending just after the oldest event.
 * This stops when the start date or the anchored event is reached. CollectAuditLogByFetchDate runs
 * Search-MailboxAuditLog, deserializes the results and, through SearchForLostAudit, refetches once
 * around gaps in the per-event Counter sequence.
 */
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser;
using Ellavan.NOMBA.ExchangeWorker.EventWriter;
using Ellavan.NOMBA.ExchangeWorker.Properties;
using Ellavan.Powershell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using Ellavan.NOMBA.ExchangeWorker.PowershellConnections;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog;

namespace Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector
{
	internal sealed class SingleMailboxAuditCollector
	{
		/// <summary>
		/// Supplies the server FQDN used in error text and maxCollectEvents, the per-query record
		/// limit; it is also passed to the connection factory.
		/// </summary>
		private readonly CollectParams worker;

		/// <summary>
		/// Set, when not null, once the thread finishes, whatever the outcome.
		/// </summary>
		private readonly ManualResetEvent manualEvent;

		private readonly IPowershellConnectionFactory powershellConnectionFactory;

		/// <summary>
		/// Turns an event identity into extended info (Counter, MailboxGuid) used for sorting, gap
		/// detection and anchoring.
		/// </summary>
		private readonly IIdentityParser identityParser;
		public SingleMailboxAuditCollector(CollectParams worker, ManualResetEvent manualEvent, IPowershellConnectionFactory powershellConnectionFactory, IIdentityParser parser)
		{
			this.worker = worker;
			this.manualEvent = manualEvent;
			this.powershellConnectionFactory = powershellConnectionFactory;
			this.identityParser = parser;
		}

		/// <summary>
		/// Orders by descending Counter, so higher counters come first; used by
		/// WipeOutDuplicatesByCounter.
		/// </summary>
		private int CompareEventsByCounter(MailboxAuditLogEvent a, MailboxAuditLogEvent b)
		{
			MailboxAuditLogEvent b1 = b;
			return b1.GetExtendedInfo(this.identityParser).Counter.CompareTo(a.GetExtendedInfo(this.identityParser).Counter);
		}

		/// <summary>
		/// Orders newest LastAccessed first, so First() is the newest event and Last() the oldest.
		/// </summary>
		static int CompareEventsByLastAccess(MailboxAuditLogEvent a, MailboxAuditLogEvent b)
		{
			return b.LastAccessed.CompareTo((a.LastAccessed));
		}

        /// <summary>
        /// Thread entry point; one connection created for the worker serves every mailbox this
        /// thread dequeues until the queue is empty.
        /// </summary>
        public void Collect(object threadObject)
		{
			try
			{
				using (var powershellConnection = this.powershellConnectionFactory.Create(this.worker, false))
				{
					while(!MailboxQueue.IsEmpty())
                    {
						SingleMailboxCollectParams progressParams = MailboxQueue.Dequeue();

						// A null entry is skipped rather than treated as the end of the queue.
						if (progressParams == null)
							continue;

						try
						{
							this.Collect(powershellConnection, progressParams);
							if (progressParams.archiveParams != null)
							{
								// The archive is collected right after its primary on the same
								// connection; an exception in the primary skips the archive.
								Collect(powershellConnection, progressParams.archiveParams);
							}
						}
						catch (Exception exc)
						{
							ExchangeWorker.WriteError(String.Format(Properties.Resources.COLLECT_MBX_ERROR, (progressParams.DisplayName),
								exc.Message));
							// A per-mailbox error only stops the thread when the runspace is no
							// longer Opened; otherwise the next mailbox is tried.
							if (powershellConnection.State != System.Management.Automation.Runspaces.RunspaceState.Opened)
							{
								Trace.TraceWarning("Powershell session state is {0}, exiting...", powershellConnection.State);
								Trace.TraceWarning("Because of critical error had to stop mailbox processing - connection to Exchange server broken");
								break;
							}
						}
					}
				}
			}
			catch (Exception exc2)
			{
                // Reached when the connection cannot be created or fails outside the per-mailbox
                // handler.
                ExchangeWorker.WriteError(String.Format(Properties.Resources.CONNECT_ERROR,
					worker.serverFQDN, exc2.Message));
                Trace.TraceWarning("Error while collecting: {0}", exc2);
            }
			finally
			{
				// Runs on every exit path, so the worker signal and the event fire even after a
				// connection failure.
				ExchangeWorker.Signal();
				this.manualEvent?.Set();
			}
		}


		private List<MailboxAuditLogEvent> CollectAuditLogByFetchDate(IPowershellConnection powershellConn, Guid mailboxGuid, DateTime fetchStartDate, DateTime fetchEndDate, SingleMailboxCollectParams mailboxParams, int recCount, int collectIteration)
	    {
		    // Zero or negative limits fall back to 5000.
		    if (recCount < 1)
		    {
			    Trace.TraceInformation($"Fetch limit is {recCount}, so set it to default 5000");
			    recCount = 5000;
		    }

		    List<MailboxAuditLogEvent> events;

		    // The mailbox is addressed by GUID and only Owner logons are searched; date bounds are
		    // appended below as UTC values.
		    string queryContent = string.Format("Search-MailboxAuditLog -Identity \"{0}\" -LogonTypes Owner -ShowDetails -ResultSize Unlimited", mailboxGuid, recCount);



		    // Human-readable window text used only for tracing.
		    string dateInterval = string.Empty;

		    // DateTime.MinValue means no lower bound, so -StartDate is omitted.
		    if (fetchStartDate != DateTime.MinValue)
		    {
			    queryContent += $" -StartDate \"{fetchStartDate.ToUniversalTime()}\"";

			    DateTime dateStart = fetchStartDate;
			    dateInterval +=
				    $" Start: {dateStart.ToShortDateString()} {dateStart.ToLongTimeString()} Local Time (Server Time)";
		    }

			    // An end date is always sent: DateTime.MaxValue is replaced by the current time.
			    if (fetchEndDate != DateTime.MaxValue)
		    {
			    DateTime dateEnd = fetchEndDate;
			    dateInterval +=
				    $" --- End: {dateEnd.ToShortDateString()} {dateEnd.ToLongTimeString()} Local Time (Server Time)";
			    queryContent += $" -EndDate \"{dateEnd.ToUniversalTime()}\"";

			    
		    }
		    else
		    {
			    DateTime dateEnd = DateTime.Now;
			    dateInterval +=
				    $" --- End: {dateEnd.ToShortDateString()} {dateEnd.ToLongTimeString()} Local Time (Server Time)";
			    queryContent += $" -EndDate \"{dateEnd.ToUniversalTime()}\"";
		    }

		    Trace.TraceInformation("Get mailbox audit log query: " + queryContent);
		    Trace.TraceInformation("Get mailbox audit log date interval: " + dateInterval);

		    var resultsCollection = powershellConn.CreateCommand().Execute(queryContent);
		    

		    events = new List<MailboxAuditLogEvent>();

		    var xmlSerializer = new XmlSerializer(typeof(MailboxAuditLogEvent));

		    // Each result's string form is parsed as a serialized MailboxAuditLogEvent; objects
		    // that fail to parse are traced and dropped.
		    foreach (var psObject in resultsCollection)
		    {
			    try
			    {
				    using (StringReader sr = new StringReader(psObject.ToString()))
				    {
					    if ((xmlSerializer.Deserialize(sr) as MailboxAuditLogEvent) is var logEvent && logEvent != null)
					    {
						    // Mailbox id and owner name come from the request, not from the
						    // record.
						    logEvent.Mailbox.Id = mailboxGuid;
						    logEvent.Mailbox.ResolvedOwnerName = mailboxParams.PrimarySMTP;
						    if (logEvent.GetExtendedInfo(this.identityParser).MailboxGuid == mailboxGuid) // this checks filters out malfunction of EWS provider while procressing too big recordset size
						    {
							    events.Add(logEvent);
						    }
						    
					    }
				    }
			    }
			    catch (Exception e)
			    {
				    Trace.TraceInformation($"Serialize {psObject} failed with {e}");
			    }
		    }

		    Trace.TraceInformation("Get mailbox audit log query executed: " + queryContent);
		    Trace.TraceInformation($"Get mailbox audit log events count: {events.Count}");

		    // From here on First() is the newest event and Last() the oldest.
		    events.Sort(CompareEventsByLastAccess);

		    #region Server-Side Events Rejection

		    // A full batch whose newest and oldest events share one timestamp cannot be split by
		    // date, so the same window is retried with 5000 more records, capped at 250000. For
		    // example, 5000 becomes 10000 and 248000 becomes 250000; at 250000 an exception is
		    // thrown instead.
		    if (events.Count == recCount && events.Last().LastAccessed == events.First().LastAccessed)
		    {
			    Trace.TraceInformation($"Records limit {recCount} is full");
			    if (recCount >= 250000)
			    {
				    throw new Exception(Properties.Resources.LIMIT_EXCEEDED);
			    }

			    recCount += 5000;
			    if (recCount > 250000)
			    {
				    recCount = 250000;
			    }

				return CollectAuditLogByFetchDate(powershellConn, mailboxGuid, fetchStartDate, fetchEndDate, mailboxParams, recCount, collectIteration);
		    }

		    // A full batch spanning several timestamps drops every event stamped with the oldest
		    // time. The callers' next window ends two seconds after the oldest remaining event, so
		    // that dropped time is fetched again.
		    if (events.Count == recCount && events.Count > 1 && events.Last().LastAccessed != events.First().LastAccessed)
			    events = events.Where(e => e.LastAccessed>events.Last().LastAccessed).ToList();

		    #endregion

		    // Calls from ProcessMailboxSequence pass 0, so this sends 1. Gap refetches pass 1,
		    // arrive here as 2 and return without searching again, so gaps are chased only one
		    // level deep.
		    return SearchForLostAudit(powershellConn, mailboxGuid, events, recCount, ++collectIteration, mailboxParams);
	    }

	    /// <summary>
	    /// Sorts the input list in place by descending Counter and keeps the first event per
	    /// Identity, returning a new list.
	    /// </summary>
	    private List<MailboxAuditLogEvent> WipeOutDuplicatesByCounter(List<MailboxAuditLogEvent> events)
	    {
		    List<MailboxAuditLogEvent> result = new List<MailboxAuditLogEvent>();
		    List<string> verify = new List<string>();

		    events.Sort(CompareEventsByCounter);

		    foreach (MailboxAuditLogEvent item in events)
		    {
			    if (verify.Contains(item.Identity))
				    continue;

			    verify.Add(item.Identity);
			    result.Add(item);
		    }

		    return result;
	    }

	    /// <summary>
	    /// Holds the two events bordering a Counter gap; on equal timestamps Earlier returns the
	    /// first event and Later the second.
	    /// </summary>
	    private sealed class EventPair
	    {
		    private readonly MailboxAuditLogEvent _first, _second;

		    public EventPair(MailboxAuditLogEvent first, MailboxAuditLogEvent second)
		    {
			    this._first = first;
			    this._second = second;
		    }

		    public MailboxAuditLogEvent Earlier()
		    {
			    return this._second.LastAccessed < this._first.LastAccessed ? this._second : this._first;
		    }
		    
			public MailboxAuditLogEvent Later()
		    {
			    return this._first.LastAccessed > this._second.LastAccessed ? this._first : this._second;
		    }
	    }

	    /// <summary>
	    /// Removes events stamped at or before lastDate and reports whether any were removed, that
	    /// is, whether the batch reached back to that date.
	    /// </summary>
	    private static bool RemoveEventIdentitiesAfterTime(List<MailboxAuditLogEvent> events, DateTime lastDate)
	    {
		    return events.RemoveAll(e => e.LastAccessed <= lastDate) > 0;
	    }


	    private List<MailboxAuditLogEvent> SearchForLostAudit(IPowershellConnection powershellConn, Guid mailboxGuid,
		    List<MailboxAuditLogEvent> events, int recCount, int recCollectIteration,
		    SingleMailboxCollectParams mailboxParams)
	    {
		    // Zero or one event cannot contain a gap and is returned in LastAccessed order without
		    // dedup.
		    if (events.Count <= 1)
			    return events;

		    // Counters descend in this list, so neighbours differing by more than 1 mark missing
		    // events; for example, counters 105 then 102 form a gap between those two events.
		    List<MailboxAuditLogEvent> resultEvents = WipeOutDuplicatesByCounter(events);

		    // Detecting gaps
		    List<EventPair> auditLogGaps = new List<EventPair>();
		    long curCounter = 0;

		    for (int k = 0; k < resultEvents.Count; k++)
		    {
			    if (k == 0)
			    {
				    curCounter = resultEvents[0].GetExtendedInfo(this.identityParser).Counter;
			    }
			    else
			    {
				    long analyzerCounterVal = resultEvents[k].GetExtendedInfo(this.identityParser).Counter;

				    if (curCounter - analyzerCounterVal > 1)
				    {
					    Trace.TraceInformation("Hole in events was detected");
					    Trace.TraceInformation($"There are {curCounter - analyzerCounterVal} missing events in that hole");
					    var desiredGap = new EventPair(resultEvents[k - 1], resultEvents[k]);

					    Trace.TraceInformation(
						    $"Hole borders for Identities: {desiredGap.Later().LastAccessed} - {desiredGap.Earlier().LastAccessed}");

					    auditLogGaps.Add(desiredGap);
				    }

				    curCounter = analyzerCounterVal;
			    }
		    }


		    // Search for gaps
		    if (recCollectIteration > 1)
		    {
			    // Nested calls at iteration 2 only dedupe and detect gaps; the refetch below runs
			    // at iteration 1 only.
			    Trace.TraceInformation("Missing gaps retrieving loop closed (Only one time allowed)");
			    return resultEvents;
		    }

		    foreach (EventPair gap in auditLogGaps)
		    {
			    // Each gap is refetched with two seconds of margin on both sides; the results are
			    // merged and deduplicated by Identity below.
			    List<MailboxAuditLogEvent> gapEvents = CollectAuditLogByFetchDate(
				    powershellConn, mailboxGuid, gap.Earlier().LastAccessed.AddSeconds(-2),
				    gap.Later().LastAccessed.AddSeconds(2), mailboxParams, recCount, recCollectIteration);
			    resultEvents.AddRange(gapEvents);
		    }

		    resultEvents = WipeOutDuplicatesByCounter(resultEvents);

		    return resultEvents;
	    }

	    /// <summary>
	    /// Queues only events whose Identity is not yet in VerifyLastIds and adds those identities
	    /// to it. Through ref it replaces the caller's list with the queued subset. Because the
	    /// list is shared across passes, overlapping windows never queue an event twice.
	    /// </summary>
	    private static void PutEventsInEventQueue(ref List<MailboxAuditLogEvent> events, List<string> VerifyLastIds)
		{
			// An empty list returns before First() and Last() are touched, leaving the caller's
			// list unchanged.
			if (events.Count == 0)
				return;

			Trace.TraceInformation($"Put events in EventQueue: {events.Count}");
			Trace.TraceInformation($"First event in collection: {events.First().LastAccessed.ToUniversalTime()} - {events.First().Identity}");

		    Trace.TraceInformation($"Last event in collection: {events.Last().LastAccessed.ToUniversalTime()} - {events.Last().Identity}");

            List<MailboxAuditLogEvent> eventList = new List<MailboxAuditLogEvent>();

			foreach (MailboxAuditLogEvent item in events)
			{
				if (VerifyLastIds.Contains(item.Identity))

				{
					if (ExchangeWorker.ExtendedLogging)
						Trace.TraceInformation("Duplicate event Identity: " + item.Identity + " is not put to queue");
					continue;
				}
				
				eventList.Add(item);
				VerifyLastIds.Add(item.Identity);
					
					if (ExchangeWorker.ExtendedLogging)
                        Trace.TraceInformation($"Event Identity: {item.Identity} with LogTime: {item.LastAccessed} goes to DB queue");
			}

			// delete events that are duplicates in the current lastEventId tracking list
			events = eventList;


			EventQueue.Queue(eventList);
		}

		/// <summary>
		/// Builds an event carrying only the mailbox id and the given LastAccessed time; no
		/// Identity or other details are set.
		/// </summary>
		private static void AddEventCrutch(List<MailboxAuditLogEvent> events, Guid mailboxGuid, DateTime accessTime)
		{

			MailboxAuditLogEvent mbxEvent = new MailboxAuditLogEvent
			{
				Mailbox = new Mailbox()
				{
					Id = mailboxGuid
				},
				LastAccessed = accessTime
			};

			events.Add(mbxEvent);
		}

		/// <summary>
		/// Chooses the mode from which of lastCollectedEventId and startDate are set; an event id
		/// without a start date throws.
		/// </summary>
		private void Collect(IPowershellConnection powershellConn, SingleMailboxCollectParams mailboxParams)
		{
			Guid mailboxGuid = mailboxParams.mailboxGuid;

			// With neither value set, no query runs: one stub event stamped now is queued for the
			// mailbox.
			if (String.IsNullOrWhiteSpace(mailboxParams.lastCollectedEventId)
				&& mailboxParams.startDate == DateTime.MinValue)
			{
				#region Create Fake Event Crutch

				Trace.TraceInformation("No LogEntryID, no fetch timestamp");

				DateTime now = DateTime.Now;
				List<MailboxAuditLogEvent> eventStubByNow = new List<MailboxAuditLogEvent>();
				AddEventCrutch(eventStubByNow, mailboxGuid, now);

				List<string> tempVerifyList = new List<string>();

				PutEventsInEventQueue(ref eventStubByNow, tempVerifyList);

				return;

				#endregion
			}

			if (String.IsNullOrWhiteSpace(mailboxParams.lastCollectedEventId)
				&& mailboxParams.startDate != DateTime.MinValue)
			{
				// Start date only: collect everything back to that date.
				ProcessMailboxSequence(powershellConn, mailboxParams.startDate, mailboxGuid, worker.maxCollectEvents, mailboxParams);
				
				return;
			}

			if (!String.IsNullOrWhiteSpace(mailboxParams.lastCollectedEventId)
				&& mailboxParams.startDate != DateTime.MinValue)
			{
				// Both set: collect back from now until the anchored event is found, with the
				// start date bounding the search.
				ProcessMailboxSequence(powershellConn, mailboxParams.startDate, mailboxParams.lastCollectedEventId, mailboxGuid, worker.maxCollectEvents, mailboxParams);

				return;
			}

			throw new Exception(string.Format("Weird behavior, cannot recognize events id / event date mix ({0})", mailboxParams.startDate.ToUniversalTime()));
		}


        /// <summary>
        /// Collects from now back to startDate in windows. Each pass sets the next window end from
        /// the oldest event, strips events at or before the window start and queues new identities.
        /// It stops when the start is reached, when two passes queue nothing, or when the next end
        /// falls before the start.
        /// </summary>
        private void ProcessMailboxSequence(IPowershellConnection powershellConn, DateTime startDate, Guid mailboxGuid, int maxRecCount, 
			SingleMailboxCollectParams mailboxParams)
		{
			// Use intersection log buffer to avoid sporadic arrival of events with timestamp fallback
			DateTime safetyIntersectionStartDate = startDate.AddSeconds(-1);
            Trace.TraceInformation("Starting collection for mailbox sequence. StartDate: " + (safetyIntersectionStartDate.ToUniversalTime()).ToString());

			// The first window ends now; later windows end near the oldest event seen.
			List<MailboxAuditLogEvent> events = CollectAuditLogByFetchDate(powershellConn, mailboxGuid, safetyIntersectionStartDate, DateTime.Now, mailboxParams, maxRecCount, 0);

			if (events.Count == 0)
			{
				Trace.TraceInformation("ProcessMailboxSequence. returning = 0 events; mbx guid: " + mailboxGuid);
				return;
			}

			int iterationCounter = 0;

			List<string> lastLogEntryIdVerifyList = new List<string>();

			bool firstEmptyIteration = true;

			while (true)
			{
				if (events.Count == 0)
				{
					Trace.TraceInformation("Iteration sequence events count reaches 0");
					break;
				}

				DateTime nextBreakPoint;

				// If one timestamp covers the whole batch, the next window ends one second before
				// it. Otherwise it ends two seconds after the oldest event; for example, an oldest
				// event at 10:00:05 gives an end of 10:00:07, and the overlap is filtered by the
				// verify list.
				if (events.Last().LastAccessed == events.First().LastAccessed)
				{
					Trace.TraceInformation(
						$"Next break point was not detected because of events.First() is {events.First().LastAccessed} and DateTime does is not suitable for divute with same value over events. Events Counting: {events.Count}");
					nextBreakPoint = events.Last().LastAccessed.AddSeconds(-1);
				}
				else
					nextBreakPoint = events.Last().LastAccessed.AddSeconds(2);

				// True when the batch reached back to the window start; those events are still
				// queued before the loop ends.
				bool streamBreak = RemoveEventIdentitiesAfterTime(events, safetyIntersectionStartDate);

				// The growth of the verify list counts events newly queued in this pass.
				int eventsBeforeAdd = lastLogEntryIdVerifyList.Count;
				PutEventsInEventQueue(ref events, lastLogEntryIdVerifyList);
				eventsBeforeAdd = lastLogEntryIdVerifyList.Count - eventsBeforeAdd;


				if (streamBreak)
				{
					Trace.TraceInformation("ProcessMailboxSequence. breaking sequence because of long plato");
					break;
				}

				Trace.TraceInformation($"Count of valid events after rejection: {eventsBeforeAdd}");

		
				// One pass that queues nothing is tolerated and fetches again; a second such pass
				// ends the loop.
				if (eventsBeforeAdd == 0)
				{
					if (firstEmptyIteration)
					{
						firstEmptyIteration = false;
						Trace.TraceInformation("Zero events attributted to EventQueue, trying increase request area");
					}
					else
					{
						Trace.TraceInformation("Breaking, no valid events by time stamp are in queue");
						break;
					}
				}

				// A window ending before its start would be empty, so collection stops.
				if (nextBreakPoint < safetyIntersectionStartDate)
				{
					Trace.TraceInformation($"No space for collect, stop anyway: {safetyIntersectionStartDate}-{nextBreakPoint}");
					break;
				}
				iterationCounter++;
				Trace.TraceInformation($"Next iteration. Counter: {iterationCounter}");
				events =CollectAuditLogByFetchDate(powershellConn, mailboxGuid, safetyIntersectionStartDate, nextBreakPoint, mailboxParams, maxRecCount, 0);
			}

			Trace.TraceInformation("Collection by DateTime Stamps Completed. StartDate: " + (safetyIntersectionStartDate.ToUniversalTime()).ToString());
			Trace.TraceInformation($"Total accepted events in queue for {mailboxGuid}: {lastLogEntryIdVerifyList.Count}");
			{
				PrintEventIdentities(lastLogEntryIdVerifyList);
			}
			return;
		}

        /// <summary>
        /// Lists collected identities only when extended logging is on.
        /// </summary>
        private static void PrintEventIdentities(List<string> identityList)
        {
            if (!ExchangeWorker.ExtendedLogging)
                return;

            Trace.TraceInformation("List of Collected Events identities Start:");
            foreach (string identity in identityList)
            {
                Trace.TraceInformation(identity);
            }

            Trace.TraceInformation("List of Collected Events identities End:");
        }

		/// <summary>
		/// Uses the same backward paging as the date-only overload, but each batch is cut at the
		/// last collected event and the loop ends once it is found. If it is never found, an
		/// overwrite message is traced and written as an error.
		/// </summary>
		private void ProcessMailboxSequence(IPowershellConnection powershellConn, DateTime startDate, string lastKnownEventId,
			Guid mailboxGuid, int maxRecCount, SingleMailboxCollectParams mailboxParams)
		{
			DateTime earliestAccessed = DateTime.MaxValue;

            // Parsing yields the anchor Counter used by RemoveEventIdentitiesUpToId; a blank id
            // gives null, which never matches.
            var anchor = String.IsNullOrWhiteSpace(lastKnownEventId)
                ? null
                : identityParser.Parse(lastKnownEventId, mailboxGuid);

			DateTime safetyIntersectionStartDate = startDate.AddSeconds(-1);

            Trace.TraceInformation($"Anchored log entry: {lastKnownEventId}");

			List<MailboxAuditLogEvent> events = CollectAuditLogByFetchDate(powershellConn, mailboxGuid, safetyIntersectionStartDate, DateTime.Now, mailboxParams, maxRecCount, 0);

			if (events.Count == 0)
			{
				Trace.TraceInformation("Nothing to collect, no audit record arrived after Anchored log entry: " + lastKnownEventId);
				return;
			}
			
			// When the newest event is the anchor itself, nothing has happened since the last run.
			if (events.First().Identity == lastKnownEventId)
			{
				Trace.TraceInformation($"Identity of last event is equal to configured value. No mailbox activity for: {mailboxGuid}.");
				return;

			}

			bool lastIdFind = false;

			DateTime nextBreakPoint;


            int iterationCounter = 0;

            List<string> lastLogEntryIdVerifyList = new List<string>();

			bool firstEmptyIteration = true;

            while (true)
			{
				if (events.Count == 0)
				{
					Trace.TraceInformation("Iteration sequence events count reaches 0");
					break;
				}

				if (events.Last().LastAccessed == events.First().LastAccessed)
				{
					Trace.TraceInformation(
						$"Next break point was not detected because of events.First() is {events.First().LastAccessed} and DateTime does is not suitable for divute with same value over events. Events Counting: {events.Count}");
					nextBreakPoint = events.Last().LastAccessed.AddSeconds(-1);
				}
				else
					nextBreakPoint = events.Last().LastAccessed.AddSeconds(2);

				lastIdFind = RemoveEventIdentitiesUpToId(events, anchor);

				int eventsBeforeAdd = lastLogEntryIdVerifyList.Count;

				PutEventsInEventQueue(ref events, lastLogEntryIdVerifyList);

				eventsBeforeAdd = lastLogEntryIdVerifyList.Count - eventsBeforeAdd;

				// Tracks the oldest timestamp among events actually queued, for the overwrite
				// message.
				events.ForEach(e => earliestAccessed = e.LastAccessed < earliestAccessed ? e.LastAccessed : earliestAccessed);

				// Reaching the anchor means every newer event has been queued, so collection ends.
				if (lastIdFind)
				{
					Trace.TraceInformation("ProcessMailboxSequence. breaking sequence because of long plato");
					break;
				}

				Trace.TraceInformation($"Count of valid events after rejection: {eventsBeforeAdd}");


				if (eventsBeforeAdd == 0)
				{
					if (firstEmptyIteration)
					{
						firstEmptyIteration = false;
						Trace.TraceInformation("Zero events attributted to EventQueue, trying increase request area");
					}
					else
					{
						Trace.TraceInformation("Breaking, no valid events by time stamp are in queue");
						break;
					}
				}

				if (nextBreakPoint < safetyIntersectionStartDate)
				{
					Trace.TraceInformation($"No space for collect, stop anyway: {safetyIntersectionStartDate}-{nextBreakPoint}");
					break;
				}

				iterationCounter++;
				Trace.TraceInformation($"Next iteration. Counter: {iterationCounter}");
				events = CollectAuditLogByFetchDate(powershellConn, mailboxGuid, safetyIntersectionStartDate, nextBreakPoint, mailboxParams, maxRecCount, 0);
			}

			// The anchor was not reached within the window. The message reports the start date,
			// the oldest collected time and the whole hours between them.
			if (!lastIdFind)
			{
				Trace.TraceInformation($"Anchored log entry was not found after {safetyIntersectionStartDate.ToUniversalTime()}: {lastKnownEventId}");
				string overwriteMessage = string.Format(Properties.Resources.MBX_LOG_OVERWRITE, mailboxParams.DisplayName, startDate.ToUniversalTime(),
					earliestAccessed.ToUniversalTime(), (int)(earliestAccessed - startDate).TotalHours);
				Trace.TraceInformation(overwriteMessage);
				ExchangeWorker.WriteError(overwriteMessage);
			}

			Trace.TraceInformation("Collection Completed. Last bound: " + lastKnownEventId);
			Trace.TraceInformation($"Total accepted events in queue for {mailboxGuid}: {lastLogEntryIdVerifyList.Count}");

			{
				PrintEventIdentities(lastLogEntryIdVerifyList);
			}

			return;
		}

        #region Optimization

        /// <summary>
        /// Removed older events, cause we are anchored on LastEventID
        /// </summary>
        private bool RemoveEventIdentitiesUpToId(List<MailboxAuditLogEvent> events, AuditEventExtendedInfo anchor)
        {
            if (anchor == null)
                return false;

            // Batches arrive in descending Counter order, so the first event with a Counter at or
            // below the anchor's starts the already collected tail. That event and everything
            // after it are removed, and an older Counter also counts as found. For example, anchor
            // 50 with counters 53, 52, 50, 49 leaves 53, 52.
            int identityIndex = events.FindIndex(e => e.GetExtendedInfo(this.identityParser).Counter <= anchor.Counter);

            if (identityIndex == -1)
                return false;

            var eventWithAnchor = events[identityIndex];
            long eventCounter = eventWithAnchor.GetExtendedInfo(this.identityParser).Counter;
            Trace.TraceInformation(eventCounter == anchor.Counter
                ? "LogEntryId found equal to the anchored event"
                : $"LogEntryId {eventWithAnchor.Identity} with Counter {eventCounter} is marked as older version, while anchor Counter is {anchor.Counter}");

            events.RemoveRange(identityIndex, events.Count - identityIndex);

            return true;
        }
        #endregion
    }
}
