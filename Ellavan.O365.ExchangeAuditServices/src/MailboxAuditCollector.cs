/*
 * Collects mailbox audit events over a PowerShell connection and hands new, de-duplicated batches
 * to EventBatchQueue. CollectMailbox is the entry point. It sends an AuditRecord, then its Next
 * record, through CollectFromLastCollection to CollectMailboxEvents (bounded by time) or
 * CollectDelegatedEvents (stops at the identity held in Source). When a remote error matches a
 * configured message, it falls back to CollectCorruptedMailbox, which splits the range into
 * chunks. Both collectors page backwards in time through repeated SearchAuditLog calls, resolve
 * folder paths of delete events and filter through a per-run list of processed identities. In
 * CollectMailbox and CollectCorruptedMailbox, non-timeout errors are traced and rethrown only when
 * the connection is no longer open; timeouts are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Xml.Serialization;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeOnlineResources;

/// <summary>
///     Mailbox audit logs collector thread object
/// </summary>
internal sealed class MailboxAuditCollector
{
	/// <summary>
	///     Logger service
	/// </summary>
	private readonly ILogger logger;

	/// <summary>
	///     Mailbox settings
	/// </summary>
	private readonly MailboxAuditLogCollectorSettings settings;

	/// <summary>
	///     Constructor
	/// </summary>
	/// <param name="settings">Mailbox audit log collector settings</param>
	/// <param name="logger">Logger service</param>
	public MailboxAuditCollector(MailboxAuditLogCollectorSettings settings, ILogger logger)
	{
		this.settings = settings;
		this.logger = logger;
	}

	/// <summary>
	///     Sort events by extinfo.counter value
	/// </summary>
	private static int CompareByCounter(MailboxAuditLogEvent a, MailboxAuditLogEvent b)
	{
		// Orders by ExtInfo.Counter descending (b compared to a), so the highest counter comes
		// first; DistinctByIdentity relies on this to keep the highest-counter copy of each
		// identity.
		return b.ExtInfo.Counter.CompareTo(a.ExtInfo.Counter);
	}

	/// <summary>
	/// Orders by LastAccessed descending, so First() is the newest record and Last() the oldest;
	/// the full-result check and the auto trimming in SearchAuditLog read First and Last with this
	/// meaning.
	/// </summary>
	private static int CompareByLastAccessed(MailboxAuditLogEvent a, MailboxAuditLogEvent b)
	{
		return b.LastAccessed.CompareTo(a.LastAccessed);
	}

	/// <summary>
	///     Removing event duplicates and add log if necessary
	/// </summary>
	/// <param name="src">Source events list</param>
	/// <param name="mailboxGuid">Mailbox guid</param>
	/// <param name="processedIds">Procsssed identities list</param>
	private void FilterAndEnqueue(ref List<MailboxAuditLogEvent> src, string mailboxGuid, ref List<string> processedIds)
	{
		// An empty list enqueues nothing and leaves processedIds unchanged.
		if (src.Count == 0)
		{
			return;
		}

		Trace.TraceInformation($"{nameof(src)}.Count = {src.Count}");
		// First and Last are traced only as diagnostics; the filtering below does not depend on
		// list order.
		DateTime firstEventTime = src.First().LastAccessed;
		Trace.TraceInformation($"{nameof(firstEventTime)} = {firstEventTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")} [{src.First().Identity}");
		DateTime lastEventTime = src.Last().LastAccessed;
		lastEventTime = lastEventTime.ToUniversalTime();
		Trace.TraceInformation($"{nameof(lastEventTime)} = {lastEventTime.ToString("yyyy-MM-ddTHH:mm:ssZ")} [{src.Last().Identity}");

		List<MailboxAuditLogEvent> filteredSource = new List<MailboxAuditLogEvent>();
		foreach (MailboxAuditLogEvent evt in src)
		{
			// processedIds belongs to the calling collector and spans all its passes, so an event
			// re-read through an overlapping window is dropped here. Example: pass one enqueues A
			// and B; pass two returns B and C, and only C is kept.
			if (processedIds.Contains(evt.Identity))
			{
				if (settings.ExtendedLogging)
				{
					Trace.TraceInformation($"{nameof(evt.Identity)} [{evt.Identity}] is already processed");
				}

				continue;
			}

			filteredSource.Add(evt);
			processedIds.Add(evt.Identity);
			if (settings.ExtendedLogging)
			{
				Trace.TraceInformation($"Item [Identity = {evt.Identity}] is added to {nameof(filteredSource)}. Record time = {evt.LastAccessed.ToString("yyyy-MM-ddTHH:mm:ssZ")}");
			}
		}

		// Replacing the caller's list through ref leaves it holding only the events that were new
		// in this pass; CollectDelegatedEvents computes its earliest time from that list.
		src = filteredSource;

		// The filtered list is enqueued even when every event was already seen and it is empty.
		EventBatchQueue.EnqueueBatch(filteredSource);
	}

	/// <summary>
	/// Builds an event carrying only the mailbox id and a timestamp; new Guid throws
	/// FormatException when mailboxGuid does not parse.
	/// </summary>
	private static void AddStubEvent(ref List<MailboxAuditLogEvent> events, string mailboxGuid, DateTime timestamp)
	{
		var evt = new MailboxAuditLogEvent
		{
			Mailbox = new Mailbox {Id = new Guid(mailboxGuid)},
			LastAccessed = timestamp
		};
		events.Add(evt);
	}

	/// <summary>
	///     Starts mailbox activity collection from the last collection datetime
	/// </summary>
	private void CollectFromLastCollection(IPowershellConnection connection, AuditRecord thread)
	{
		// The current UTC time is the end of the collection window in all three branches.
		DateTime timestamp = DateTime.UtcNow;
		string id = thread.Id.ToString();
		if (string.IsNullOrEmpty(thread.Source))
		{
			// No Source and no stored timestamp means a first collection that looks back
			// InitialCollectionGap days. Example: a gap of 3 at 12:00 UTC starts the window three
			// days earlier at 12:00.
			if (thread.Timestamp == DateTime.MinValue)
			{
				// for mailboxes w/o last collection datetime
				var startTime = timestamp.AddDays(-settings.InitialCollectionGap);
				Trace.TraceInformation("Mailbox last collection datetime is not set. Use initial collection gap.");
				CollectMailboxEvents(connection, startTime, timestamp, id, settings.MaxCollectEvents, thread);
				return;
			}
		}

		// No Source with a stored timestamp gives incremental collection of the mailbox's own
		// events from that timestamp up to now.
		if (string.IsNullOrEmpty(thread.Source) && thread.Timestamp != DateTime.MinValue)
		{
			// for 2013 with single mailbox (internal mailbox monitoring)
			CollectMailboxEvents(connection, thread.Timestamp, timestamp, id, settings.MaxCollectEvents, thread);
			return;
		}

		// A Source with a stored timestamp selects the delegated path, which stops paging when it
		// reaches the event whose Identity equals Source.
		if (!string.IsNullOrEmpty(thread.Source) && thread.Timestamp != DateTime.MinValue)
		{
			CollectDelegatedEvents(connection, thread.Timestamp, timestamp, thread.Source, id, settings.MaxCollectEvents, thread);
			return;
		}

		// The remaining case, a Source with no stored timestamp, is rejected; CollectMailbox
		// traces and logs this exception and carries on while the connection is open.
		throw new Exception("Not supported configuration. Last collection " +
		                    thread.Timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
	}

	/// <summary>
	///     Thread callBack function
	/// </summary>
	/// <param name="thread">Job thread object</param>
	/// <param name="connection">Powershell connection object</param>
	public void CollectMailbox(AuditRecord thread, IPowershellConnection connection)
	{
		try
		{
			TraceHelper.TraceVerbose("Collecting data for mailbox: Mailbox source = {0}. Mailbox GUID = {1}. Last collection datetime = {2}", thread.Target, thread.Id,
				thread.Timestamp);

			// Устанавливаем интервал сбора данных и получаем события
			CollectFromLastCollection(connection, thread);
		}
		catch (TimeoutException te)
		{
			// Timeouts are traced and rethrown at once, so neither the corrupted-mailbox fallback
			// nor the Next record is attempted.
			Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target, thread.Id, te.ToString());
			throw;
		}
		catch (PowershellCommandException pe)
		{
			Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target, thread.Id, pe.ToString());
			string errorSummary = null;

			// The handler expects pe to be the Ellavan.Common.Powershell.AggregateException type
			// and walks each of its inner exceptions in turn.
			foreach (Exception e in ((Ellavan.Common.Powershell.AggregateException) pe).InnerExceptions)
			{
				Exception rapsoeException = e;
				// Each non-remote inner exception is logged as its own service error record
				// carrying the outer message; only RemoteException instances go on to the
				// corrupted-mailbox check.
				if (!(rapsoeException is RemoteException))
				{
					errorSummary = string.Format(
						ExchangeResources.GetResourceStringA(),
						thread.Target, pe.Message);
					logger.LogRecord(new ServiceRecord
					{
						Message = errorSummary,
						Location = settings.ManagedObject,
						Status = Status.Error,
						Source = CollectorResources.EventSource
					});
					continue;
				}

				foreach (string msg in settings.CorruptedMailboxErrorMessages)
				{
					// A remote error counts as a corrupted mailbox only when it has no inner
					// exception and its message contains one of the configured fragments, compared
					// case-insensitively; for example the fragment "abc" matches the message
					// "xABCy".
					if (rapsoeException.InnerException == null && rapsoeException.Message.IndexOf(msg, StringComparison.InvariantCultureIgnoreCase) >= 0)
					{
						Trace.TraceInformation("Got exception while collect mailbox activity. Mailbox GUID = {0}", thread.Id);
						CollectCorruptedMailbox(thread, DateTime.UtcNow, connection);
						// break stops at the first matching fragment, so each matching inner
						// exception starts exactly one chunked recollection.
						break;
					}
				}
			}

			// While the connection is still open the error is swallowed, which lets the Next
			// record below run; otherwise the original PowershellCommandException is rethrown to
			// the caller.
			if (connection.State != PowershellConnectionState.Open)
			{
				Trace.TraceError("Connection state is " + connection.State);
				Trace.TraceError("Failed to restore connection to exchange server");
				throw; // power shell exception
			}
		}
		catch (Exception e)
		{
			// Any other failure, including the unsupported-configuration exception, is traced and
			// logged as a service error record.
			Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target, thread.Id, e.ToString());
			string errorSummary = string.Format(
				ExchangeResources.GetResourceStringA(),
				thread.Target, e.Message);
			logger.LogRecord(new ServiceRecord
			{
				Message = errorSummary,
				Location = settings.ManagedObject,
				Status = Status.Error,
				Source = CollectorResources.EventSource
			});

			// This error is also swallowed while the connection is open and rethrown unchanged
			// once it is not.
			if (connection.State != PowershellConnectionState.Open)
			{
				Trace.TraceError("Connection state is " + connection.State);
				Trace.TraceError("Failed to restore connection to exchange server");
				throw; // power shell exception
			}
		}

		// Mailbox delegated admins audit log update
		try
		{
			// The chained record goes through the same dispatch and the same error handling, with
			// its own corrupted-mailbox fallback; a null Next ends the call.
			if (thread.Next != null)
			{
				TraceHelper.TraceVerbose("Collecting delegated admins mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Last collection datetime = {2}", thread.Target, thread.Id,
					thread.Timestamp);
				CollectFromLastCollection(connection, thread.Next);
			}
		}
		catch (TimeoutException te)
		{
			// Timeouts here are rethrown too; whatever the first record already enqueued stays
			// enqueued.
			Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target,
				thread.Id, te.ToString());
			throw;
		}
		catch (PowershellCommandException pe)
		{
			Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target,
				thread.Id, pe.ToString());
			string errorSummary = null;

			foreach (Exception e in ((Ellavan.Common.Powershell.AggregateException) pe).InnerExceptions)
			{
				Exception rapsoeException = e;
				if (!(rapsoeException is RemoteException))
				{
					errorSummary = string.Format(
						ExchangeResources.GetResourceStringA(),
						thread.Target, pe.Message);
					logger.LogRecord(new ServiceRecord
					{
						Message = errorSummary,
						Location = settings.ManagedObject,
						Status = Status.Error,
						Source = CollectorResources.EventSource
					});
					continue;
				}

				foreach (string msg in settings.CorruptedMailboxErrorMessages)
				{
					if (rapsoeException.InnerException == null && rapsoeException.Message.IndexOf(msg, StringComparison.InvariantCultureIgnoreCase) >= 0)
					{
						Trace.TraceInformation("Got exception while collect delegated admins mailbox activity. Mailbox GUID = {0}", thread.Id);
						// The fallback in this block collects thread.Next, while the trace and log
						// messages still name the outer thread's Target and Id.
						CollectCorruptedMailbox(thread.Next, DateTime.UtcNow, connection);
						break;
					}
				}
			}

			if (connection.State != PowershellConnectionState.Open)
			{
				Trace.TraceError("Connection state is " + connection.State);
				Trace.TraceError("Failed to restore connection to exchange server");
				throw; // power shell exception
			}
		}
		catch (Exception e)
		{
			Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target,
				thread.Id, e.ToString());
			string errorSummary = string.Format(
				ExchangeResources.GetResourceStringA(),
				thread.Target, e.Message);
			logger.LogRecord(new ServiceRecord
			{
				Message = errorSummary,
				Location = settings.ManagedObject,
				Status = Status.Error,
				Source = CollectorResources.EventSource
			});

			if (connection.State != PowershellConnectionState.Open)
			{
				Trace.TraceError("Connection state is " + connection.State);
				Trace.TraceError("Failed to restore connection to exchange server");
				throw; // power shell exception
			}
		}
	}

	/// <summary>
	/// Recollects a record's range in consecutive chunks rather than in one query; each chunk has
	/// its own error handling, so a failed chunk is traced and, while the connection stays open,
	/// the loop moves on to the next.
	/// </summary>
	private void CollectCorruptedMailbox(AuditRecord thread,
		DateTime timestamp, IPowershellConnection connection)
	{
		// collection will be failed on a big gap
		// so make several collection iterations
		DateTime start = thread.Timestamp.ToUniversalTime();
		// Without a stored timestamp the range starts InitialCollectionGap days before the given
		// timestamp.
		if (thread.Timestamp == DateTime.MinValue)
		{
			start = timestamp.AddDays(-settings.InitialCollectionGap);
		}

		// Initial collections read their cap on the chunk count from a separate setting.
		int maxIntervalCount = thread.Timestamp == DateTime.MinValue
			? settings.CorruptedMailboxMaxInitialIntervalCount
			: settings.CorruptedMailboxMaxIntervalCount;
		// increment is the chunk length in seconds: the range split into maxIntervalCount parts,
		// but never shorter than CorruptedMailboxMinInterval. Example: a 7-day range is 604800 s;
		// with 10 intervals and a 3600 s minimum, increment is 60480 s and the loop runs 10 times.
		var timeSpan = timestamp - start;
		var increment =
			Math.Max(Math.Ceiling(timeSpan.TotalSeconds / maxIntervalCount),
				settings.CorruptedMailboxMinInterval);
		// The loop count comes from the total length and the increment; a 1800 s range with a 3600
		// s minimum runs once, and a zero-length range runs no chunk.
		for (var iter = 0; iter < Math.Ceiling(timeSpan.TotalSeconds / increment); iter++)
		{
			var end = start.AddSeconds(increment);
			// The last chunk is clamped so that no query goes past the given timestamp.
			if (end > timestamp)
			{
				end = timestamp;
			}

			try
			{
				string mailbox = thread.Id.ToString();
				// The branches mirror CollectFromLastCollection for each chunk; a record with a
				// Source but no stored timestamp matches none of them, so its chunks collect
				// nothing.
				if (string.IsNullOrEmpty(thread.Source))
				{
					if (thread.Timestamp == DateTime.MinValue)
					{
						// for mailboxes w/o last collection datetime
						Trace.TraceInformation("Mailbox last collection datetime is not set. Use initial collection gap.");
						TraceHelper.TraceVerbose("Collection interval: {0} - {1}. Mailbox: {2}", start, end, thread.Id);
						CollectMailboxEvents(connection, start, end, mailbox, settings.MaxCollectEvents, thread);
					}
				}

				if (string.IsNullOrEmpty(thread.Source) && thread.Timestamp != DateTime.MinValue)
				{
					// for 2013 with single mailbox (internal mailbox monitoring)
					TraceHelper.TraceVerbose("Collection interval: {0} - {1}. Mailbox: {2}", start, end, thread.Id);
					CollectMailboxEvents(connection, start, end, mailbox, settings.MaxCollectEvents, thread);
				}
				else if (!string.IsNullOrEmpty(thread.Source) && thread.Timestamp != DateTime.MinValue)
				{
					// The delegated branch queries from the chunk start to the overall end in one
					// call and then leaves the loop, so on the first chunk it covers the whole
					// range; a later chunk reaches it only after earlier chunks failed and were
					// swallowed.
					TraceHelper.TraceVerbose("Collection interval: {0} - {1}. Mailbox: {2}", start, timestamp, thread.Id);
					CollectDelegatedEvents(connection, start, timestamp, thread.Source, mailbox, settings.MaxCollectEvents, thread);
					Trace.TraceInformation("Corrupted mailbox ({0}) activity collection: mailbox activity is collected from the first found item", mailbox);
					break;
				}
			}
			catch (TimeoutException te)
			{
				Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target, thread.Id,
					te.ToString());
				throw;
			}
			catch (PowershellCommandException pe)
			{
				Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target,
					thread.Id, pe.ToString());
				// Unlike CollectMailbox, only the first non-remote inner exception is logged, and
				// remote ones are not checked against the corrupted-mailbox messages, so this
				// method never calls itself.
				foreach (Exception e in ((Ellavan.Common.Powershell.AggregateException) pe).InnerExceptions)
				{
					Exception rapsoeException = e;

					if (!(rapsoeException is RemoteException))
					{
						string errorSummary = string.Format(
							ExchangeResources.GetResourceStringA(),
							thread.Target, pe.Message);
						logger.LogRecord(new ServiceRecord
						{
							Message = errorSummary,
							Location = settings.ManagedObject,
							Status = Status.Error,
							Source = CollectorResources.EventSource
						});
						break;
					}
				}

				// The error is swallowed while the connection is open, so the remaining chunks
				// still run.
				if (connection.State != PowershellConnectionState.Open)
				{
					Trace.TraceError("Connection state is " + connection.State);
					Trace.TraceError("Failed to restore connection to exchange server");
					throw; // power shell exception
				}
			}
			catch (Exception e)
			{
				Trace.TraceError("Error collecting mailbox activity. Mailbox source = {0}. Mailbox GUID = {1}. Error = {2}", thread.Target, thread.Id,
					e.ToString());
				string errorSummary = string.Format(
					ExchangeResources.GetResourceStringA(),
					thread.Target, e.Message);
				logger.LogRecord(new ServiceRecord
				{
					Message = errorSummary,
					Location = settings.ManagedObject,
					Status = Status.Error,
					Source = CollectorResources.EventSource
				});

				if (connection.State != PowershellConnectionState.Open)
				{
					Trace.TraceError("Connection state is " + connection.State);
					Trace.TraceError("Failed to restore connection to exchange server");
					throw; // power shell exception
				}
			}

			// Chunks are contiguous: each one starts where the previous one ended, whether or not
			// that chunk succeeded.
			start = end;
		}
	}

	/// <summary>
	///     Collect specified mailbox audit logs
	/// </summary>
	/// <param name="connection">Server connection properties</param>
	/// <param name="mailboxGuid">Mailbox guid</param>
	/// <param name="start">Collection interval start</param>
	/// <param name="end">Collection interval end</param>
	/// <param name="thread">Service info</param>
	/// <param name="maxEntries">Max entries to collect per call</param>
	/// <param name="iteration">Current iteration</param>
	/// <param name="auto">Remove records of the earliest timestamp</param>
	private List<MailboxAuditLogEvent> SearchAuditLog
		(IPowershellConnection connection, string mailboxGuid, DateTime start, DateTime end, AuditRecord thread, int maxEntries, int iteration, bool auto)
	{
		// A limit below 1 is replaced by 5000, which is also the base for the enlarge-and-retry
		// step below.
		if (maxEntries < 1)
		{
			Trace.TraceInformation("MaxCollectEvents is not set or less 1. So use default value: " + maxEntries);
			maxEntries = 5000;
		}

		// mailboxGuid must parse as a GUID; new Guid throws FormatException otherwise, before any
		// command is sent.
		Guid guid = new Guid(mailboxGuid);
		// The script text is built from looked-up fragments, with the GUID and the result limit
		// appended.
		string command = StringLookup.GetString(-587406558) + guid + StringLookup.GetString(-587406611) + maxEntries;
		// DateTime.MinValue means no lower bound, so the start clause is left out; bounds are sent
		// in UTC with a trailing Z.
		if (start != DateTime.MinValue)
		{
			command = command + StringLookup.GetString(-587406599) + start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") +
			          StringLookup.GetString(-587406651);
		}

		// DateTime.MaxValue as the end is replaced by the current time, so the query always
		// carries an upper bound.
		if (end != DateTime.MaxValue)
		{
			command = command + StringLookup.GetString(-587406627) + end.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") +
			          StringLookup.GetString(-587406651);
		}
		else
		{
			command = command + StringLookup.GetString(-587406627) + DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") +
			          StringLookup.GetString(-587406651);
		}

		Trace.TraceInformation(StringLookup.GetString(-587406677) + command);

		IPowershellCommand commandPs = null;
		ICollection<PSObject> psObjectBag = null;

		// The command object is disposed in finally even when Execute throws; the exception itself
		// propagates to the caller.
		commandPs = connection.CreateCommand();
		try
		{
			commandPs.CommandText = command;
			commandPs.IsScript = true;
			psObjectBag = commandPs.Execute();
		}
		finally
		{
			commandPs?.Dispose();
		}

		List<MailboxAuditLogEvent> records = new List<MailboxAuditLogEvent>();
		// The string form of each PSObject is parsed as the XML of one MailboxAuditLogEvent.
		var eventFormatter = new XmlSerializer(typeof(MailboxAuditLogEvent));
		bool anyErrors = false;
		foreach (PSObject psRecord in psObjectBag)
		{
			try
			{
				var serialReader = new StringReader(psRecord.ToString());
				object eventObject = eventFormatter.Deserialize(serialReader);
								if (eventObject != null && eventObject is MailboxAuditLogEvent)
								{
									MailboxAuditLogEvent record = eventObject as MailboxAuditLogEvent;
									// Every kept record is stamped with this mailbox's GUID and
									// with owner values from the AuditRecord: Operation always
									// overwrites MailboxResolvedOwnerName, while Details only
									// fills an empty OwnerUpn.
									record.Mailbox.Id = guid;

									record.MailboxResolvedOwnerName = thread.Operation;
									if (string.IsNullOrEmpty(record.Mailbox.OwnerUpn))
									{
										record.Mailbox.OwnerUpn = thread.Details;
									}

									// Only records whose ExtInfo.MailboxGuid equals the requested
									// GUID are kept, so the count compared with maxEntries below
									// can be lower than the number of returned objects.
									if (record.ExtInfo.MailboxGuid == guid)
									{
										records.Add(record);
									}
								}
			}
			catch (Exception e)
			{
				// A record that fails to parse is traced and skipped; the flag yields one service
				// error record per call, not one per failure.
				anyErrors = true;
				Trace.TraceError("Unable to serialize record: " + psRecord.ToString() + ". Error: " + e.ToString());
			}

			}

			if (anyErrors)
			{
				logger.LogRecord(new ServiceRecord(ExchangeResources.GetResourceStringD(), settings.ManagedObject, Status.Error, CollectorResources.EventSource));
		}


		Trace.TraceInformation("Executed command = " + command);
		Trace.TraceInformation("Records count = " + records.Count);
		// Sorting puts the newest record first, so Last() is the oldest.
		records.Sort(CompareByLastAccessed);

		// A full result whose newest and oldest records share one timestamp cannot be narrowed by
		// time, so the query repeats with the limit raised by 5000, capped at 250000. Example:
		// 5000 records all at 10:00:05 lead to a retry with 10000; a full result already at 250000
		// throws instead.
		if (records.Count == maxEntries && records.Last().LastAccessed == records.First().LastAccessed)
		{
			Trace.TraceInformation("Some records will be skipped ... Recollecting with higher MaxCollectEvents...");
			// prevent infinite loop - exception will generated
			if (maxEntries >= 250000)
			{
				throw new Exception(ExchangeResources.GetResourceStringD());
			}

			maxEntries += 5000;
			if (maxEntries > 250000)
			{
				maxEntries = 250000;
			}

			// The retry keeps iteration and auto unchanged, and its result is returned in place of
			// this one.
			return SearchAuditLog(connection, mailboxGuid, start, end, thread, maxEntries, iteration, auto);
		}

		// removing records starting from timestamp
		if (auto)
		{
			// With auto set and more than one distinct timestamp, every record at the oldest
			// timestamp is dropped. Example: records at 10:05, 10:03 and 10:03 keep only 10:05.
			// The collectors set their next window end two seconds after the oldest record they
			// receive, so a later query covers that time again.
			if (records.Count > 1)
			{
				if (records.Last().LastAccessed != records.First().LastAccessed)
				{
					DateTime cutoffTime = records.Last().LastAccessed;
					records = records.Where(x => x.LastAccessed > cutoffTime).ToList();
				}
			}
		}

		// The list is passed on for counter-gap checking with iteration raised by one; when it
		// holds more than one record, the list returned is in counter order rather than time
		// order.
		return CollectGaps(connection, mailboxGuid, ref records, maxEntries, iteration + 1, thread);
	}

	/// <summary>
	/// Keeps one event per Identity, the one with the highest counter, and returns them in
	/// descending counter order; the input list is sorted in place as a side effect.
	/// </summary>
	private static List<MailboxAuditLogEvent> DistinctByIdentity(List<MailboxAuditLogEvent> source)
	{
		List<MailboxAuditLogEvent> res = new List<MailboxAuditLogEvent>();
		List<string> processedIds = new List<string>();
		source.Sort(CompareByCounter);
		foreach (MailboxAuditLogEvent evt in source)
		{
			if (!processedIds.Contains(evt.Identity))
			{
				processedIds.Add(evt.Identity);
				res.Add(evt);
			}
		}

		return res;
	}

	/// <summary>
	///     Automatically increase collection interval if possibly some data were not found
	/// </summary>
	/// <param name="connection">Connection to powershell</param>
	/// <param name="mailboxGuid">Mailbox guid</param>
	/// <param name="source">Source events</param>
	/// <param name="maxEntries">Max entries to collect per call</param>
	/// <param name="iteration">Current iteration</param>
	/// <param name="thread">Service info</param>
	private List<MailboxAuditLogEvent> CollectGaps
		(IPowershellConnection connection, string mailboxGuid, ref List<MailboxAuditLogEvent> source,
			int maxEntries, int iteration, AuditRecord thread)
	{
		if (source.Count <= 1)
		{
			// nothing to check for gaps
			return source;
		}

		// Gaps are found on the de-duplicated list in descending counter order; neighbouring
		// counters that differ by more than one mean the events in between were not returned.
		List<MailboxAuditLogEvent> res = DistinctByIdentity(source);
		long currId = 0;
		List<MailboxEventPair> gaps = new List<MailboxEventPair>();
		for (var i = 0; i < res.Count; i++)
		{
			if (i == 0)
			{
				currId = res[i].ExtInfo.Counter;
			}
			else
			{
				long eventId = res[i].ExtInfo.Counter;
				// Example: counters 10, 9 and 6 give 9 − 6 = 3, so the pair (9, 6) becomes a gap,
				// while 10 and 9 are adjacent and do not.
				if (currId - eventId > 1)
				{
					Trace.TraceInformation("Possible loss of data   : ");
					Trace.TraceInformation("Missed events count : " + (currId - eventId));
					MailboxEventPair gap = new MailboxEventPair(res[i - 1], res[i]);
					Trace.TraceInformation(StringLookup.GetString(-587406891) + gap.Latest().LastAccessed.ToString("yyyy-MM-ddTHH:mm:ssZ") +
					                       StringLookup.GetString(-587406914) + gap.Earliest().LastAccessed.ToString("yyyy-MM-ddTHH:mm:ssZ"));
					gaps.Add(gap);
				}

				currId = eventId;
			}
		}

		// Recursion stops after one refill level: a top-level SearchAuditLog passes iteration 1
		// here, so its gaps are refilled, while the refill queries arrive with iteration 2 and
		// return after detection only.
		if (iteration > 1)
		{
			// do not increase - can cause infinite collection
			Trace.TraceInformation("Do not increase interval");
			return res;
		}

		{
			// collect missing events if possible
			foreach (MailboxEventPair gap in gaps)
			{
				// Each gap is queried again over the times of its two bordering events, widened by
				// two seconds on each side and with auto set; the results are merged and
				// de-duplicated by identity again.
				DateTime start = gap.Earliest().LastAccessed.AddSeconds(-2);
				DateTime end = gap.Latest().LastAccessed.AddSeconds(2);
				var missingRecords = SearchAuditLog(connection, mailboxGuid, start, end, thread, maxEntries, iteration, true);
				res.AddRange(missingRecords);
			}

			res = DistinctByIdentity(res);
		}
		return res;
	}

	/// <summary>
	///     Custom check if current events contain lastHash
	/// </summary>
	/// <param name="source">Source events</param>
	/// <param name="lastHash">Last saved event hash</param>
	private bool RemoveFromIdentity(ref List<MailboxAuditLogEvent> source, string lastHash)
	{
		// An empty marker cannot match, so the list is left as it is and false is returned.
		if (string.IsNullOrEmpty(lastHash))
		{
			return false;
		}

		List<MailboxAuditLogEvent> newSrc = new List<MailboxAuditLogEvent>();
		bool found = false;
		// Every event from the first one whose Identity equals lastHash onward, in list order, is
		// collected and then removed, so only the events before the marker stay. Example: A, B, C,
		// D with marker C leaves A and B and returns true.
		for (var i = 0; i < source.Count; i++)
		{
			MailboxAuditLogEvent evt = source[i];
			if (found || evt.Identity == lastHash)
			{
				newSrc.Add(evt);
				found = true;
			}
		}

		foreach (MailboxAuditLogEvent evt in newSrc)
		{
			source.Remove(evt);
		}

		return found;
	}

	/// <summary>
	///     Custom check if current events contain record time value
	/// </summary>
	/// <param name="source">Source events</param>
	/// <param name="since">Time value</param>
	private static bool RemoveUpTo(ref List<MailboxAuditLogEvent> source, DateTime since)
	{
		int count = source.Count;
		// Keeps only events strictly later than since and reports whether anything was removed; an
		// event exactly at since counts as removed.
		source = source.Where(src => src.LastAccessed > since).ToList();
		return source.Count != count;
	}

	/// <summary>
	///     Log processed identities to trace
	/// </summary>
	private void TraceProcessed(List<string> collected)
	{
		// Writes each string in the list to the trace, one per line, only when ExtendedLogging is
		// on; the callers pass their processed-identity list.
		if (!settings.ExtendedLogging)
		{
			return;
		}
		Trace.TraceInformation("Folders that not found:");
		foreach (string fld in collected)
		{
			Trace.TraceInformation(fld);
		}

		Trace.TraceInformation("Folders logging end");
	}

	/// <summary>
	///     Find missed paths for folders
	/// </summary>
	/// <param name="records">Events to process</param>
	/// <param name="index">Folders cached</param>
	/// <param name="connection">Powershell connection</param>
	/// <param name="mailboxIdentity">Mailbox guid as string</param>
	private void ResolveFolderPaths
		(IEnumerable<MailboxAuditLogEvent> records, ref Dictionary<string, string> index,
			IPowershellConnection connection, string mailboxIdentity)
	{
		MailboxAuditLogEvent record = null;
		foreach (MailboxAuditLogEvent evt in records)
		{
			record = evt;

			// Only delete events get folder paths filled in (016's parser gives HardDelete and
			// SoftDelete the one type etDelete). The folder index is loaded once,
			// on the first event that needs it, and reused across loop passes through the ref
			// parameter.
			if (record.Operation != MailboxAuditLogEvent.EventType.etDelete)
			{
				continue;
			}

			// Only delete events that have no path yet start the lookup; events that already carry
			// a path are left untouched.
			if (string.IsNullOrEmpty(record.Folder.PathName))
			{
				if (settings.ExtendedLogging)
				{
					Trace.TraceInformation("{0} : Folder path name is not defined for folder id = {1}. Event timestamp = {2}", mailboxIdentity, record.Folder.Id,
						record.LastAccessed);
				}
				// A null index is loaded here at most once per successful load; on failure it
				// stays null, break skips the remaining events of this call, and the next call
				// with the same ref tries again.
				if (index == null)
				{
					try
					{
						index = PowershellDictionaryLoader.ExecuteDictionaryScript(connection, mailboxIdentity);
					}
					catch (Exception e)
					{
						Trace.TraceError("[{0}] Getting folder index error = {1}.", mailboxIdentity, e.ToString());
						break;
					}
				}

				FillFolderPath(record, index);
			}
		}
	}

	/// <summary>
	///     Fill folder properties
	/// </summary>
	/// <param name="evt">Event to process</param>
	/// <param name="index">Folders cached</param>
	private void FillFolderPath(MailboxAuditLogEvent evt, Dictionary<string, string> index)
	{
		// With no index, or a folder id absent from it, PathName is left as it was.
		if (index == null)
		{
			return;
		}

		if (index.ContainsKey(evt.Folder.Id))
		{
			evt.Folder.PathName = index[evt.Folder.Id];
			if (settings.ExtendedLogging)
			{
				Trace.TraceInformation("Folder path name = " + evt.Folder.PathName);
			}
		}
		else
		{
			if (settings.ExtendedLogging)
			{
				Trace.TraceInformation("Folder index doesn't contain Id = " + evt.Folder.Id);
			}
		}
	}

	/// <summary>
	///     Collect specified mailbox audit logs
	/// </summary>
	/// <param name="connection">Server connection properties</param>
	/// <param name="lastCollection">Last collection datetime</param>
	/// <param name="today">Current datetime</param>
	/// <param name="srcHost">Mailbox guid</param>
	/// <param name="maxEntries">Collection events limit</param>
	/// <param name="thread">Service info</param>
	private void CollectMailboxEvents(IPowershellConnection connection, DateTime lastCollection, DateTime today, string srcHost,
		int maxEntries, AuditRecord thread)
	{
		// collect starting with overlap
		lastCollection = lastCollection.AddSeconds(-1);
		Trace.TraceInformation("Try to collect data starting from - " + lastCollection.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
		// The first query uses auto false, so records at the oldest timestamp are kept, and
		// iteration 0, so counter gaps may be refilled once.
		List<MailboxAuditLogEvent> source = SearchAuditLog(connection, srcHost, lastCollection, today, thread, maxEntries, 0, false);

		if (source.Count == 0)
		{
			Trace.TraceInformation("No data found for mailbox: Collection source = {0}. Mailbox GUID = {1}.", thread.Target, thread.Id);
			return;
		}

		// notfound is the processed-identity list shared by every FilterAndEnqueue call of this
		// run, and it removes duplicates across the overlapping windows; folderIterationsCount
		// only numbers the passes for the trace.
		int folderIterationsCount = 0;
		List<string> notfound = new List<string>();

		//try to download all needed data
		bool someEventsLoaded = true;
		// The folder index is loaded lazily by ResolveFolderPaths and reused across all passes.
		Dictionary<string, string> folderIndex = null;

		// Each pass pages further back in time: the window keeps lastCollection as its start and
		// moves its end to just after the oldest record returned, until the start is reached or a
		// second pass adds nothing new.
		while (true)
		{
			if (source.Count == 0)
			{
				Trace.TraceInformation("No data could be collected on current interval");
				break;
			}

			// If all records share one timestamp, the next end is one second before it, which
			// skips that second; otherwise the end is the oldest time plus two seconds, which
			// re-reads its records. Example: an oldest record at 10:30:00 gives a next end of
			// 10:30:02.
			if (source.Last().LastAccessed == source.First().LastAccessed)
			{
				Trace.TraceInformation("Can be out of interval : From : " + source.First().LastAccessed.ToString("yyyy-MM-ddTHH:mm:ssZ") + ";Count=" + source.Count);
				today = source.Last().LastAccessed;
				today = today.AddSeconds(-1);
			}
			else
			{
				today = source.Last().LastAccessed;
				today = today.AddSeconds(2);
			}

			// lastCollection was moved back one second at the start, so an event at or before it
			// shows that the window has reached collected data; such events are removed, and the
			// loop ends once this pass is enqueued. Example: 10:00:00 becomes 09:59:59, and an
			// event at 09:59:59 stops the loop.
			bool alreadyLoaded = RemoveUpTo(ref source, lastCollection);
			ResolveFolderPaths(source, ref folderIndex, connection, srcHost);

			int folderstarted = notfound.Count;
			// folderfinished is the number of identities that were new in this pass.
			FilterAndEnqueue(ref source, srcHost, ref notfound);
			int folderfinished = notfound.Count - folderstarted;
			if (alreadyLoaded)
			{
				Trace.TraceInformation("Already loaded : Data is uploaded");
				break;
			}

			Trace.TraceInformation("Folders path names detected : " + folderfinished);

			// The first pass with nothing new clears someEventsLoaded, which also makes the next
			// query run with auto false; any later pass with nothing new ends the loop.
			if (folderfinished == 0)
			{
				if (!someEventsLoaded)
				//folders are not resolved on second prob. break iteration
				{
					Trace.TraceInformation("No data could be collected on current interval");
					break;
				}

				someEventsLoaded = false;
				Trace.TraceInformation("Folders are not resolved: try to collect more events, interval +2 sec");
			}

			// A next end earlier than the window start means the whole range has been covered.
			if (today < lastCollection)
			{
				Trace.TraceInformation("Data is uploaded from " + lastCollection.ToString("yyyy-MM-ddTHH:mm:ssZ") + " to " +
				                       today.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\n");
				break;
			}

			folderIterationsCount++;
			Trace.TraceInformation("Collection iteration = " + folderIterationsCount);
			// The next query keeps the same start and limit and restarts at iteration 0, so gap
			// refilling applies again.
			source = SearchAuditLog
				(connection, srcHost, lastCollection, today, thread, maxEntries, 0, someEventsLoaded);
		}

		Trace.TraceInformation(StringLookup.GetString(-587405566) + lastCollection.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
		Trace.TraceInformation("Total events processed:" + srcHost + StringLookup.GetString(-587405627) + notfound.Count);
		TraceProcessed(notfound);
	}

	/// <summary>
	///     Collect delegated admins mailbox audit logs
	/// </summary>
	/// <param name="connection">Server connection properties</param>
	/// <param name="lastCollection">Last collection datetime</param>
	/// <param name="today">Current datetime</param>
	/// <param name="srcSite">Monitoring event source</param>
	/// <param name="srcHost">Mailbox guid</param>
	/// <param name="maxEntries">Max events to collect</param>
	/// <param name="thread">Service info</param>
	private void CollectDelegatedEvents(IPowershellConnection connection, DateTime lastCollection,
		DateTime today, string srcSite, string srcHost, int maxEntries, AuditRecord thread)
	{
		Trace.TraceInformation("Mailbox source = " + srcSite);
		// Unlike CollectMailboxEvents, the start is not moved back and the first query drops the
		// oldest-timestamp records (auto true); the end of paging is found by identity, not by
		// time.
		List<MailboxAuditLogEvent> response = SearchAuditLog(connection, srcHost, lastCollection, today, thread, maxEntries, 0, true);
		if (response.Count == 0)
		{
			Trace.TraceInformation("No mailbox activity found - internal events collection: Mailbox source = " + srcSite);
			return;
		}

		// If the first record in the returned order is the Source marker itself, the method
		// returns at once and no warning is logged.
		if (response.First().Identity == srcSite)
		{
			Trace.TraceInformation("No data found for mailbox: Collection source = {0}. Mailbox GUID = {1}.", thread.Target,
				thread.Id);
			return;
		}

		bool alreadyLoaded = false;
		List<string> notfound = new List<string>();
		int collectionIteration = 0;
		// earliestAccessed tracks the oldest time among the newly enqueued events across all
		// passes and feeds the warning below.
		DateTime earliestAccessed = DateTime.MaxValue;
		// restart works as someEventsLoaded does in CollectMailboxEvents: the first pass with
		// nothing new clears it, it is passed as auto to later queries, and any later pass with
		// nothing new ends the loop.
		bool restart = true;
		Dictionary<string, string> folderIndex = null;
		while (true)
		{
			if (response.Count == 0)
			{
				Trace.TraceInformation("No data could be collected on current interval");
				break;
			}

			if (response.Last().LastAccessed == response.First().LastAccessed)
			{
				Trace.TraceInformation("Can be out of interval : From : " + response.First().LastAccessed.ToString("yyyy-MM-ddTHH:mm:ssZ") + ";Count=" + response.Count);
				today = response.Last().LastAccessed.AddSeconds(-1.0);
			}
			else
			{
				today = response.Last().LastAccessed.AddSeconds(2.0);
			}

			// Cuts the Source marker and everything after it; finding the marker means the data of
			// the previous run has been reached, and the loop ends once this pass is enqueued.
			alreadyLoaded = RemoveFromIdentity(ref response, srcSite);
			ResolveFolderPaths(response, ref folderIndex, connection, srcHost);
			int folderstarted = notfound.Count;
			FilterAndEnqueue(ref response, srcHost, ref notfound);
			int folderfinished = notfound.Count - folderstarted;
			// response now holds only this pass's new events, so the minimum covers only what was
			// actually enqueued.
			response.ForEach(evt => earliestAccessed = evt.LastAccessed < earliestAccessed ? evt.LastAccessed : earliestAccessed);
			if (alreadyLoaded)
			{
				Trace.TraceInformation("Already loaded : Data is uploaded");
				break;
			}

			Trace.TraceInformation("Folders path names detected : " + folderfinished);
			if (folderfinished == 0)
			{
				if (!restart)
				{
					Trace.TraceInformation("No data could be collected on current interval");
					break;
				}

				restart = false;
				Trace.TraceInformation("Folders are not resolved: try to collect more events, interval +2 sec");
			}

			if (today < lastCollection)
			{
				Trace.TraceInformation("Data is uploaded from " + lastCollection.ToString("yyyy-MM-ddTHH:mm:ssZ") + " to " + today.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\n");
				break;
			}

			collectionIteration++;

			Trace.TraceInformation("Collection iteration = " + collectionIteration);
			response = SearchAuditLog(connection, srcHost, lastCollection, today, thread, maxEntries, 0, restart);
		}

		// If paging ended without meeting the marker, a warning record reports the target, the
		// start time, the earliest collected event and the whole hours between them. Example: a
		// start of 08:00 and an earliest event at 11:30 report 3.
		if (!alreadyLoaded)
		{
			Trace.TraceInformation("No admin events found, Today val =" + lastCollection.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") +
			                       StringLookup.GetString(-587405776) + srcSite);
			string msg = string.Format(ExchangeResources.GetResourceStringG(), thread.Target, lastCollection.ToUniversalTime(),
				earliestAccessed.ToUniversalTime(), (int) (earliestAccessed - lastCollection).TotalHours);
			Trace.TraceInformation(msg);
			logger.LogRecord(new ServiceRecord
			{
				Message = msg,
				Location = settings.ManagedObject,
				Status = Status.Warning,
				Source = CollectorResources.EventSource
			});
		}

		Trace.TraceInformation("Delegated admins mailbox activity collection has been finished. Mailbox source = " + srcSite);
		Trace.TraceInformation("Total events processed:" + srcHost + StringLookup.GetString(-587405627) + notfound.Count);
		TraceProcessed(notfound);
	}
}
