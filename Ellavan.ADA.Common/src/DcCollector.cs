/*
 * Collects audit data from one domain controller through an event-collector stub and reports its
 * outcome. StartCollection can begin asynchronous agent-side log collection, and CollectFromDc
 * then copies or remotely collects the events, folds the copy statistics into a locked aggregator
 * and signals copyCompleteEvent. CollectTimestamps has the stub write per-entry timestamps to a
 * temporary file, parses them into the shared TimestampLedger under the ledger's own lock and
 * signals timestampsCompleteEvent. Errors and warnings go to Trace and, unless suppressed, to the
 * shared logger, which is locked around each write.
 */
using Ellavan.ADA.Common;
using static Ellavan.ADA.Common.ADDumperClass;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Utils;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Ellavan.Common.Services.IO;

internal sealed class DcCollector
{
	/// <summary>
	/// Report options are set only when AutoAudit is off: CollectADEvents if logon events are
	/// collected, otherwise EnableHighWaterMarkers. With AutoAudit on, the field keeps its default
	/// value. The stub is created once here and reused by every collection call.
	/// </summary>
	public DcCollector(string name, string sDomainNameDNS, string sAuditPath, TimestampLedger led, DcOptionsContainer options, IOmitContainer smartList, IEventCollectorStubFactory stubFactory, ILogger config, string auditLogEntityName, AccountInfo ai)
	{
		this.dcName = sDomainNameDNS;
		this.logger = config;
		this.options = options;
		this.ledger = led;
		this.name = name;
		this.auditPath = sAuditPath;
		this.omitPath = options.CollectOptions.OmitPath;
		this.auditLogEntityName = auditLogEntityName;
		this.account = ai;
		if (!options.CollectOptions.AutoAudit)
		{
			this.reportOptions = (options.CollectOptions.CollectLogonEvents ? ReportOptions.CollectADEvents : ReportOptions.EnableHighWaterMarkers);
		}
		this.omitContainer = smartList;
		this.stub = stubFactory.CreateStub();
	}

	public string GetDcName()
	{
		return this.dcName;
	}

	/// <summary>
	/// A ManualResetEvent stays signaled after CollectFromDc sets it; nothing in this class resets
	/// it.
	/// </summary>
	public ManualResetEvent GetCopyCompleteEvent()
	{
		return this.copyCompleteEvent;
	}

	/// <summary>
	/// An AutoResetEvent releases one waiter per Set done by CollectTimestamps.
	/// </summary>
	public AutoResetEvent GetTimestampsCompleteEvent()
	{
		return this.timestampsCompleteEvent;
	}

	/// <summary>
	/// Returns the statistics accumulated so far and clears them, so each batch is handed out once;
	/// the result is null if nothing was accumulated since the last call.
	/// </summary>
	public void TakeCopyStats(out DcFileCopyStats stats)
	{
		this.copyStats.TakeStats(out stats);
	}

	/// <summary>
	/// Always returns true; before any accumulation the values are 0 and DateTime.MinValue.
	/// </summary>
	public bool TryGetLastOperation(out ulong numLeft, out DateTime lTime)
	{
		return this.copyStats.TryGetProgress(out numLeft, out lTime);
	}

	public bool GetLastRunSucceeded()
	{
		return this.lastRunSucceeded;
	}

	public void SetLastRunSucceeded(bool bIsError)
	{
		this.lastRunSucceeded = bIsError;
	}

	public bool GetHadErrors()
	{
		return this.hadErrors;
	}

	private void SetHadErrors(bool value)
	{
		this.hadErrors = value;
	}

	public DateTime GetCollectionStartTime()
	{
		return this.collectionStartTime;
	}

	private void SetCollectionStartTime(DateTime at)
	{
		this.collectionStartTime = at;
	}

	public int GetStatusCode()
	{
		return this.statusCode;
	}

	public void SetStatusCode(int errors)
	{
		this.statusCode = errors;
	}

	/// <summary>
	/// Gives 1 if errors were ever recorded, plus 0.1 per copy attempt. Two clean attempts give
	/// 0.2; two attempts with errors give 1.2. The value is not capped.
	/// </summary>
	public float GetProgress()
	{
		return (float)(this.GetHadErrors() ? 1 : 0) + 0.1f * (float)this.copyAttempts;
	}

	/// <summary>
	/// Starts asynchronous collection and records the start time only when both UseAgent and
	/// CollectEventsOnDC are on; otherwise it only traces. Credentials are passed only when an
	/// account was supplied, else both are null. Stub errors are reported and then rethrown to the
	/// caller.
	/// </summary>
	public void StartCollection()
	{
		Trace.TraceInformation("Preparing Audit DC for data gathering: " + this.GetDcName());
		Trace.TraceInformation("EventsCollection (start read security events): collectEventsOnDC = {0}, collectOnce = {1}, FromFirstFile = {2}, NeedToWait = {3}", new object[]
		{
			this.options.CollectOptions.CollectEventsOnDC,
			this.options.CollectOptions.CollectOnce,
			this.GetLastRunSucceeded(),
			this.GetHadErrors()
		});
		if (this.options.CollectOptions.UseAgent)
		{
			try
			{
				if (this.options.CollectOptions.CollectEventsOnDC)
				{
					this.stub.StartLogsCollection(this.GetDcName(), this.auditPath, this.omitPath, this.GetCollectOptions(this.options.CollectOptions), this.reportOptions, EventCollectorNativeStub.ADDumperOptions.Async, (this.account != null) ? this.account.UserName : null, (this.account != null) ? this.account.Password : null);
					this.SetCollectionStartTime(DateTime.Now);
				}
			}
			catch (Exception ex)
			{
				this.ReportError(ex);
				throw;
			}
		}
		Trace.TraceInformation("Security Log can be locked in EventCollector.cs:DCStub.ProcessOneDC(), DC = " + this.GetDcName());
	}

	/// <summary>
	/// The impersonation context is disposed when CollectFromDc returns or throws.
	/// </summary>
	public void CollectWithImpersonation()
	{
		using (ImpersonatorSingleton.Instance.ImpersonateContext())
		{
			this.CollectFromDc();
		}
	}

	/// <summary>
	/// On the agent path CopyFilesFromDCEx yields the success flag, warning text and statistics,
	/// and a returned call resets failureCount. The remote path yields only warning text, so empty
	/// statistics for this DC are created and success is assumed. Exceptions are reported and
	/// counted, not rethrown.
	/// </summary>
	public void CollectFromDc()
	{
		Trace.TraceInformation("Read events in DC " + this.GetDcName());
		bool flag = false;
		string text = null;
		DcFileCopyStats dcFileCopyStats = null;
		try
		{
			if (this.options.CollectOptions.UseAgent)
			{
				Trace.TraceInformation("Trying collect using native for " + this.GetDcName());
				flag = this.stub.CopyFilesFromDCEx(this.GetDcName(), this.auditPath, this.options.CollectOptions.WaitCollectEventsOnDC, (uint)this.options.CollectOptions.LimitCopyFile, (this.account != null) ? this.account.UserName : null, (this.account != null) ? this.account.Password : null, out text, out dcFileCopyStats);
				this.failureCount = 0;
				Trace.TraceInformation("Copying for {0} is completed. Ok = {1}", new object[]
				{
					this.GetDcName(),
					flag
				});
			}
			else
			{
				Trace.TraceInformation("Use remote collection for {0}. NEW METHODS = {1}", new object[]
				{
					this.GetDcName(),
					this.GetCollectOptions(this.options.CollectOptions)
				});
				this.stub.RemoteCollect(this.GetDcName(), this.auditPath, this.omitPath, this.GetCollectOptions(this.options.CollectOptions), this.reportOptions, (this.account != null) ? this.account.UserName : null, (this.account != null) ? this.account.Password : null, out text);
				dcFileCopyStats = new DcFileCopyStats(this.GetDcName());
				flag = true;
			}
		}
		catch (Exception ex)
		{
			this.ReportError(ex);
			this.failureCount++;
		}
		finally
		{
			// The finally block runs on every path so that warnings are logged, the attempt is
			// counted, the statistics are merged (a null batch is ignored) and waiters on the copy
			// event are released even after a failure.
			this.ReportWarnings(text);
			this.copyAttempts++;
			// After four failing calls without a reset, failureCount is 4, so the flag becomes
			// true even though this call failed.
			flag |= (this.failureCount > 3);
			// hadErrors is combined by OR, so once true it stays true here.
			this.SetHadErrors(this.GetHadErrors() || flag);
			this.SetLastRunSucceeded(flag);
			this.copyStats.Accumulate(dcFileCopyStats);
			this.GetCopyCompleteEvent().Set();
		}
		Trace.TraceInformation("Read events in DC DONE. WE are ready for LDIF generating...");
	}

	public void CollectTimestampsWithImpersonation()
	{
		using (ImpersonatorSingleton.Instance.ImpersonateContext())
		{
			this.CollectTimestamps();
		}
	}

	/// <summary>
	/// Does work only when the CollectTimestamps option is on; otherwise it just signals the event.
	/// Exceptions are reported, not rethrown. The finally block removes the temporary file and
	/// always sets the event.
	/// </summary>
	public void CollectTimestamps()
	{
		string text = null;
		try
		{
			if (this.options.CollectOptions.CollectTimestamps)
			{
				// Path.GetTempFileName creates an empty file on disk, which is why the finally
				// block must delete it.
				text = Path.GetTempFileName();
				if (this.options.ReportingOptions.UseHighTraceLevel)
				{
					Trace.TraceInformation("GetTimeStampFileName : " + text);
				}
			}
			if (this.options.CollectOptions.CollectTimestamps)
			{
				Trace.TraceInformation("Starting GetTimestamps for " + this.GetDcName());
				if (this.options.CollectOptions.UseAgent)
				{
					this.stub.CollectTimeStamps(this.GetDcName(), text, this.omitPath, (this.account != null) ? this.account.UserName : null, (this.account != null) ? this.account.Password : null);
				}
				else
				{
					this.stub.CollectTimeStampsRemote(this.GetDcName(), text, this.omitPath, (this.account != null) ? this.account.UserName : null, (this.account != null) ? this.account.Password : null);
				}
				Trace.TraceInformation("GetTimestamps completed for " + this.GetDcName());
				this.StoreTimestamps(text);
			}
		}
		catch (Exception ex)
		{
			this.ReportError(ex);
		}
		finally
		{
			this.DeleteTempFile(text);
			this.GetTimestampsCompleteEvent().Set();
		}
	}

	/// <summary>
	/// A null, empty or missing path is skipped. A failed delete is only traced as a warning.
	/// </summary>
	private void DeleteTempFile(string path)
	{
		try
		{
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				if (this.options.ReportingOptions.UseHighTraceLevel)
				{
					Trace.TraceInformation("Deleting Temp Time file");
				}
				File.Delete(path);
			}
		}
		catch (Exception ex)
		{
			Trace.TraceWarning("Removing temp file error: " + ex.Message);
		}
	}

	/// <summary>
	/// The ledger lock is held for the whole parse, so other writers cannot interleave RecordLatest
	/// calls. It is released on both paths; on error this happens before the rethrow.
	/// </summary>
	private void StoreTimestamps(string path)
	{
		Trace.TraceInformation("Load DC timestamps from tmp path " + path);
		this.ledger.AcquireLock();
		if (this.options.ReportingOptions.UseHighTraceLevel)
		{
			Trace.TraceInformation("Start reading data");
		}
		try
		{
			if (this.options.ReportingOptions.UseHighTraceLevel)
			{
				Trace.TraceInformation("TimeStampFileName: " + path);
			}
			CompressedFile compressedFile = new CompressedFile(path);
			using (StreamReader streamReader = compressedFile.BeginUsingStreamReader(Encoding.ASCII))
			{
				if (this.options.ReportingOptions.UseHighTraceLevel)
				{
					Trace.TraceInformation("Parse timestamps");
				}
				string text;
				// The do-while reads at least one line, and empty lines are skipped.
				do
				{
					text = streamReader.ReadLine();
					if (!string.IsNullOrEmpty(text))
					{
						// Each line is "name|dd.MM.yyyy HH:mm:ss.ffffff". The trimmed text before
						// the first '|' is the entry name, and the trimmed rest is parsed exactly
						// with the invariant culture. A line without '|' makes Substring throw,
						// which ends the parse and reaches CollectTimestamps' catch.
						string entryName = text.Substring(0, text.IndexOf("|")).Trim();
						DateTime dateTime = DateTime.ParseExact(text.Substring(text.IndexOf("|") + 1).Trim(), "dd.MM.yyyy HH:mm:ss.ffffff", DateTimeFormatInfo.InvariantInfo);
						this.ledger.RecordLatest(entryName, dateTime);
					}
				}
				while (!streamReader.EndOfStream);
			}
		}
		catch (Exception ex)
		{
			Trace.TraceInformation("StoreTimestamps ERROR: " + ex.Message);
			this.ledger.ReleaseLock();
			throw ex;
		}
		if (this.options.ReportingOptions.UseHighTraceLevel)
		{
			Trace.TraceInformation("Store timestamps completed");
		}
		this.ledger.ReleaseLock();
	}

	/// <summary>
	/// Builds the message from the resource format with the DC name and exception message. The
	/// helper supplies the HRESULT, defaulting to -1, and one specific HRESULT whose decimal form
	/// appears in the text gets an extra hint appended.
	/// </summary>
	private void ReportError(Exception exc)
	{
		string text = string.Format(Resources.STR_ERR_DC_ERROR, this.GetDcName(), exc.Message);
		int hresult = ExceptionHelper.HResult(exc, -1);
		if (hresult == -2147024891)
		{
			if (text.Contains("0x-2147024891"))
			{
				text += " (You may need to check the execution permissions policy. For more details, refer to https://go.microsoft.com/fwlink/?LinkID=135170)";
			}
		}
		// This custom format is decimal, not hexadecimal: it pads to nine digits with a literal x
		// after the first, so -1 gives "-0x00000001".
		string hresultCode = hresult.ToString("0x#######0");
		// With smart reporting, the code is attached to the logged warning only when the omit
		// container lists it. The container is locked because other users may share it.
		if (this.omitContainer != null && this.options.ReportingOptions.UseSmartErrorReporting)
		{
			bool isListedCode = false;
			lock (this.omitContainer)
			{
				if (this.omitContainer.Contains(hresultCode))
				{
					isListedCode = true;
				}
			}
			this.LogWarning(text, isListedCode ? hresultCode : string.Empty);
		}
		else
		{
			this.LogWarning(text, string.Empty);
		}
		Trace.TraceError("Error {0} : {1}", new object[]
		{
			text,
			hresultCode
		});
	}

	/// <summary>
	/// Each piece that SplitMessage returns is logged as its own warning, formatted with the DC
	/// name.
	/// </summary>
	private void ReportWarnings(string messages)
	{
		if (!string.IsNullOrEmpty(messages))
		{
			foreach (string text in this.SplitMessage(messages))
			{
				if (!string.IsNullOrEmpty(text))
				{
					this.LogWarning(string.Format(Resources.STR_WRN_DC_WARNING, this.GetDcName(), text), string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// The message is always traced. A logger record is written only if a logger exists and
	/// warnings are not suppressed, and the lock serializes writers sharing that logger.
	/// </summary>
	private void LogWarning(string message, string errorCode)
	{
		Trace.TraceWarning(message);
		if (this.logger == null || this.options.ReportingOptions.SuppressWarnings)
		{
			return;
		}
		lock (this.logger)
		{
			this.logger.LogRecord(new ServiceRecord("Event Log Auditing Agent " + this.name + ": " + message, this.auditLogEntityName, Status.Warning, ProductModule.SecurityLogEventCollection.ToString(), ChangeProviderType.Common.ToString(), errorCode));
		}
	}

	/// <summary>
	/// Finds every offset of each ErrorTypes prefix, sorts the offsets and cuts the message at
	/// them. Each piece starts with its prefix, and any text before the first prefix becomes its
	/// own piece. Example: "Error: a Warning: b" gives offsets 0 and 9, so the pieces are "Error: a
	/// " and "Warning: b". On any exception, including an ErrorTypes value without a prefix, the
	/// whole message is returned as one item.
	/// </summary>
	private ArrayList SplitMessage(string message)
	{
		ArrayList arrayList = new ArrayList();
		try
		{
			Array values = Enum.GetValues(typeof(ErrorTypes));
			ArrayList arrayList2 = new ArrayList();
			foreach (object errorTypeValue in values)
			{
				ErrorTypes errorTypes = (ErrorTypes)errorTypeValue;
				int searchOffset = 0;
				string text = DcCollector.GetErrorPrefix(errorTypes);
				if (!string.IsNullOrEmpty(text))
				{
					while (-1 != (searchOffset = message.IndexOf(text, searchOffset)))
					{
						arrayList2.Add(searchOffset);
						// Stepping one past the match lets IndexOf find the next occurrence
						// instead of the same one forever.
						searchOffset++;
					}
				}
			}
			arrayList2.Sort();
			int segmentStart = 0;
			IEnumerator offsetEnumerator = arrayList2.GetEnumerator();
			{
				while (offsetEnumerator.MoveNext())
				{
					object boxedOffset = offsetEnumerator.Current;
					int prefixOffset = (int)boxedOffset;
					if (prefixOffset - segmentStart > 0)
					{
						arrayList.Add(message.Substring(segmentStart, prefixOffset - segmentStart));
					}
					segmentStart = prefixOffset;
				}
			}
			arrayList.Add(message.Substring(segmentStart, message.Length - segmentStart));
		}
		catch (Exception ex)
		{
			Trace.TraceInformation("Exception in SplitMessage() method: " + ex.ToString());
			arrayList.Clear();
			arrayList.Add(message);
		}
		return arrayList;
	}

	/// <summary>
	/// Adds the strict-filtration and ETW flags to the logon-derived options.
	/// </summary>
	private CollectOptions GetCollectOptions(DcCollectOptions flags)
	{
		CollectOptions collectOptions = this.GetLogonCollectOptions();
		if (flags.ClearEventLogStrictFiltration)
		{
			collectOptions |= CollectOptions.optionClearEventLogStrictFiltration;
		}
		if (flags.UseEtwApi)
		{
			collectOptions |= CollectOptions.optionCollectEtw;
		}
		return collectOptions;
	}

	/// <summary>
	/// Empty unless logon events are collected. Then registry bit 2 adds domain DNS resolution and
	/// bit 4 adds FQDN resolution, so a value of 6 sets both.
	/// </summary>
	private CollectOptions GetLogonCollectOptions()
	{
		CollectOptions collectOptions = default(CollectOptions);
		if (this.options.CollectOptions.CollectLogonEvents)
		{
			int logonResolveOptions = Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LogonResolveOptions;
			collectOptions = CollectOptions.optionCollectLogsessionEvents;
			if ((logonResolveOptions & 2) == 2)
			{
				collectOptions |= CollectOptions.optionResolveLogonDomainDns;
			}
			if ((logonResolveOptions & 4) == 4)
			{
				collectOptions |= CollectOptions.optionResolveLogonFQDN;
			}
		}
		return collectOptions;
	}

	/// <summary>
	/// Only Warning and Error have prefixes; any other value throws, and SplitMessage catches that.
	/// </summary>
	private static string GetErrorPrefix(ErrorTypes type)
	{
		if (ErrorTypes.Warning == type)
		{
			return "Warning: ";
		}
		if (ErrorTypes.Error != type)
		{
			throw new ArgumentException("Incorrect error type");
		}
		return "Error: ";
	}

	private readonly ReportOptions reportOptions;

	private readonly IOmitContainer omitContainer;

	private readonly DcOptionsContainer options;

	private readonly string name;

	private readonly ILogger logger;

	private readonly string auditPath;

	private readonly IEventCollectorStub stub;

	private readonly TimestampLedger ledger;

	/// <summary>
	/// Reset only when the agent copy call returns; the remote path neither resets nor increments
	/// it on success.
	/// </summary>
	private int failureCount;

	/// <summary>
	/// Incremented once per CollectFromDc call and read by GetProgress.
	/// </summary>
	private int copyAttempts;

	private string omitPath;

	private string auditLogEntityName;

	private AccountInfo account;

	private readonly string dcName;

	private bool lastRunSucceeded;

	private bool hadErrors;

	private DateTime collectionStartTime;

	/// <summary>
	/// Only set from outside through SetStatusCode; this class never reads it.
	/// </summary>
	private int statusCode;

	private readonly ManualResetEvent copyCompleteEvent = new ManualResetEvent(false);

	private readonly AutoResetEvent timestampsCompleteEvent = new AutoResetEvent(false);

	private DcCollector.CopyStatsAggregator copyStats = new DcCollector.CopyStatsAggregator();

	/// <summary>
	/// Every member works under syncRoot, so the collecting thread and readers can call it
	/// concurrently. The progress fields are kept apart from stats, so they survive TakeStats
	/// clearing the batch.
	/// </summary>
	private sealed class CopyStatsAggregator
	{
		public void Accumulate(DcFileCopyStats stats)
		{
			if (stats == null)
			{
				return;
			}
			object syncObject = this.syncRoot;
			lock (syncObject)
			{
				// The first batch after a take starts from an empty container named after the
				// incoming DC, which the batch is then added onto.
				if (this.stats == null)
				{
					this.stats = new DcFileCopyStats(stats.DcName);
				}
				this.stats += stats;
				this.numFilesLeft = this.stats.NumFileLeftInQueue;
				this.lastOperationTime = this.stats.LastOperationTime;
			}
		}

		public void TakeStats(out DcFileCopyStats stats)
		{
			object syncObject = this.syncRoot;
			lock (syncObject)
			{
				stats = this.stats;
				this.stats = null;
			}
		}

		public bool TryGetProgress(out ulong numLeft, out DateTime lTime)
		{
			object syncObject = this.syncRoot;
			lock (syncObject)
			{
				numLeft = this.numFilesLeft;
				lTime = this.lastOperationTime;
			}
			return true;
		}

		private DcFileCopyStats stats;

		private ulong numFilesLeft;

		private object syncRoot = new object();

		private DateTime lastOperationTime = DateTime.MinValue;
	}
}
