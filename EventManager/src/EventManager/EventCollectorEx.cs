/*
 * Collects event logs from many servers in parallel through a COM collection engine. Servers are
 * queued with AddServer, then Collect starts one STA background thread per queued job. Each worker
 * decides whether to use agents and builds one collect task per event log from the positions
 * already stored in the repository. It runs the session under impersonation, moves result files
 * from the short-term folder into the repository and adds a CollectReportEx to a list shared by
 * all workers under a lock. GetLogNames and IsWriteAgentsToAppLog are static helpers that need no
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using RepositoryLib;
using ELMLib;
using System.Security.Cryptography;
using System.Text;
using ELMLib.Helpers;
using ELMLib.Impersonation;
using CollectEngineLib;
using EventCollectorLib;

namespace EventManager
{
	public class EventCollectorEx
	{
		/// <summary>
		/// Per-server settings handed to one worker thread; the worker disposes it when done, which
		/// releases the COM filters object.
		/// </summary>
		private sealed class CollectJob : IDisposable
		{
			public readonly EventCollectorLib.Filters CollectFilters;

			public readonly string ServerName;

			public readonly bool UseAgents;

			public readonly IImpersonationToken SessionImpersonationToken;

			public readonly IImpersonationToken FileImpersonationToken;

			public CollectJob(string server, bool useAgents, EventCollectorLib.Filters filters, IImpersonationToken impersonationToken, IImpersonationToken impersonationAAToken)
			{
				this.ServerName = server;
				this.UseAgents = useAgents;
				this.CollectFilters = filters;
				this.SessionImpersonationToken = impersonationToken;
				this.FileImpersonationToken = impersonationAAToken;
			}

			public void Dispose()
			{
				Marshal.ReleaseComObject(CollectFilters);
			}
		}

		/// <summary>
		/// Undef means the server is skipped entirely; True and False decide whether the session
		/// uses agents.
		/// </summary>
		private enum CollectMode
		{
			False,
			True,
			Undef
		}

		private readonly IImpersonationToken impersonationToken;

		private readonly IImpersonationToken impersonationAAToken;

		/// <summary>
		/// One job per server name, filled by AddServer and walked by Collect.
		/// </summary>
		private readonly List<CollectJob> tasks = new List<CollectJob>();

		/// <summary>
		/// Written by several worker threads at once, so additions go through SaveReportToReport,
		/// which locks on this list.
		/// </summary>
		private readonly List<CollectReportEx> _collectedReports = new List<CollectReportEx>();

		private readonly string perositoryPath = string.Empty;

		private readonly string fullShortTermPath = string.Empty;

		/// <summary>
		/// Upper bound on threads Collect keeps in its list before it waits for one to finish.
		/// </summary>
		private readonly int maxThreadCount = 100;

		public EventCollectorEx(string perositoryPath, string fullShortTermPath, IImpersonationToken impersonationToken, IImpersonationToken impersonationAAToken, int maxThreadCount = 100)
		{
			this.perositoryPath = perositoryPath;
			this.fullShortTermPath = fullShortTermPath;
			this.impersonationToken = impersonationToken;
			this.impersonationAAToken = impersonationAAToken;
			this.maxThreadCount = maxThreadCount;
		}

		/// <summary>
		/// Names are compared with ordinal equality, so a repeated server is ignored and keeps its
		/// first filters and agent setting.
		/// </summary>
		public void AddServer(string server, bool useAgents, EventCollectorLib.Filters filters)
		{
			if (tasks.Find((CollectJob t) => t.ServerName == server) == null)
			{
				tasks.Add(new CollectJob(server, useAgents, filters, impersonationToken, impersonationAAToken));
			}
		}

		/// <summary>
		/// The returned list is this instance's own list, which the next Collect call clears.
		/// </summary>
		public List<CollectReportEx> Collect()
		{
			CollectJob taskInfo = null;
			_collectedReports.Clear();
			List<Thread> list = new List<Thread>();
			foreach (CollectJob item in tasks)
			{
				taskInfo = item;
				Thread thread = new Thread(ThreadWork);
				// Each worker uses COM collection objects, so it runs in a single-threaded
				// apartment; background threads do not keep the process alive.
				thread.SetApartmentState(ApartmentState.STA);
				thread.IsBackground = true;
				list.Add(thread);
				try
				{
					thread.Start(taskInfo);
				}
				catch (ThreadAbortException)
				{
					thread.Abort();
				}
				// When the limit is reached, Collect waits for the oldest started thread before
				// starting another. With a limit of 2 and jobs A, B, C: start A and B, join A,
				// start C, join B, then the final loop joins C.
				if (list.Count >= maxThreadCount)
				{
					List<Thread> startedThreads = list;
					foreach (Thread oldestThread in startedThreads)
					{
						oldestThread.Join();
						list.Remove(oldestThread);
						// Leaving the loop right after Remove stops the enumerator from moving
						// over the list it just changed.
						break;
					}
				}
			}
			// Every remaining thread is joined, so all reports are in the list before it is
			// returned.
			foreach (Thread runningThread in list)
			{
				runningThread.Join();
			}
			return _collectedReports;
		}

		private void SaveReportToReport(CollectReportEx report)
		{
			List<CollectReportEx> collectedReports = _collectedReports;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(collectedReports, ref lockTaken);
				_collectedReports.Add(report);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(collectedReports);
				}
			}
		}

		/// <summary>
		/// Returns true unless the provider registry key exists and its
		/// EnableDetailedLoggingForRandA value is 0. The 64-bit key is used when the process is
		/// 64-bit. A read error, such as a non-integer value, is traced and leaves the default
		/// true.
		/// </summary>
		public static bool IsWriteAgentsToAppLog()
		{
			bool keyFound = false;
			bool result = true;
			try
			{
				using (RegistryKey registryKey = RegistryHelper.GetProviderRegistryKey(IntPtr.Size == 8))
				{
					if (registryKey != null)
					{
						keyFound = true;
					}
					if (keyFound)
					{
						result = ((int)registryKey.GetValue("EnableDetailedLoggingForRandA", 1) != 0);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("IsWriteAgentsToAppLog: Failed to detect agent logging state: {0}", ex);
			}
			return result;
		}

		/// <summary>
		/// Runs a throwaway collect task against the Application log only to obtain the list of
		/// logs the server reports. The pairs map each log name to its display name, or to the name
		/// again when there is none.
		/// </summary>
		public static List<KeyValuePair<string, string>> GetLogNames(string serverName, bool useAgents, bool countEmpty)
		{
			CollectEngineLib.ICollectEngine_3 iCollectEngine_ = new CollectEngineLib.CollectEngine_3Class();
			CollectSession collectSession = iCollectEngine_.CreateSession(serverName, useAgents, true, EventCollectorEx.IsWriteAgentsToAppLog());
			ITaskConfig taskConfig = new TaskConfigClass();
			ITaskResult2 taskResult = new TaskResult2Class();
			try
			{
				taskConfig.SetSavePath(Path.GetTempPath());
				taskConfig.SetEventLog("Application");
				taskConfig.SetLastPosition(0u, 0u);
				taskConfig.SetFilter(string.Empty);
				taskConfig.SeekLastFirstRun = false;
				taskConfig.PreferredAPI = 1;
				string taskDescription = taskConfig.Commit();
				string taskName = collectSession.AddTask(taskDescription);
				collectSession.Run(ProductInfo.GetProductInfo().ProductCode);
				taskResult.Init(collectSession.GetTaskResult(taskName));
				// A non-zero task error becomes a COMException carrying the engine's error text.
				if (taskResult.ErrorCode != 0)
				{
					throw new COMException(taskResult.ErrorText);
				}
				List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
				object[] array = taskResult.LogInfoList as object[];
				if (array != null)
				{
					object[] array2 = array;
					foreach (object obj in array2)
					{
						ILogInfo logInfo = (ILogInfo)obj;
						// Equivalent to Enabled && (countEmpty || NumOfRecords != 0): disabled
						// logs are always skipped, and empty logs are kept only when countEmpty is
						// true.
						if (logInfo.Enabled && countEmpty || logInfo.Enabled && !countEmpty && logInfo.NumOfRecords != 0)
						{
							list.Add(!string.IsNullOrEmpty(logInfo.DisplayName) ? new KeyValuePair<string, string>(logInfo.Name, logInfo.DisplayName) : new KeyValuePair<string, string>(logInfo.Name, logInfo.Name));
						}
					}
				}
				return list;
			}
			finally
			{
				// COM objects are released in reverse order of creation, whether the method
				// returns or throws.
				Marshal.ReleaseComObject(taskResult);
				Marshal.ReleaseComObject(taskConfig);
				Marshal.ReleaseComObject(collectSession);
				Marshal.ReleaseComObject(iCollectEngine_);
			}
		}

		/// <summary>
		/// Worker thread body, one per job. If the agent setting resolves to null, the thread
		/// returns before creating a session.
		/// </summary>
		private void ThreadWork(object o)
		{
			CollectJob taskInfo = o as CollectJob;
			string traceMessage = "[Thread]Scan for ";
			string server = taskInfo.ServerName;
			traceMessage = traceMessage + server + " - started at " + DateTime.Now.ToLongTimeString();
			Tracer.TraceInfo(0u, traceMessage);
			// Each server gets its own subfolder in both the full and the short-term repositories.
			string Repository = perositoryPath + "\\" + taskInfo.ServerName + "\\";
			string ShortTermRepository = fullShortTermPath + "\\" + taskInfo.ServerName + "\\";
			bool? useAgents = GetUseAgents(taskInfo);
			if (!useAgents.HasValue)
			{
				return;
			}
			ICollectEngine_3 @class = new CollectEngine_3Class();
			CollectSession collectSession = @class.CreateSession(taskInfo.ServerName, useAgents.Value, true, IsWriteAgentsToAppLog());
			try
			{
				try
				{
					List<string> list = new List<string>();
					IECEventLogEnum eventLogs = (IECEventLogEnum)taskInfo.CollectFilters.EventLogs;
					foreach (EventCollectorLib.EventLog eventLog in eventLogs)
					{
						// Building a task description reads and creates repository folders, so it
						// runs under the file impersonation token, not the session one.
						using (new ImpersonationContext(taskInfo.FileImpersonationToken))
						{
							list.Add(collectSession.AddTask(CreateTaskDescription(Repository, ShortTermRepository, eventLog, taskInfo)));
						}
						Marshal.ReleaseComObject(eventLog);
					}
					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();
					// Only the collect run itself uses the session impersonation token.
					using (new ImpersonationContext(taskInfo.SessionImpersonationToken))
					{
						collectSession.Run(ProductInfo.GetProductInfo().ProductCode);
					}
					stopwatch.Stop();
					Tracer.TraceInfo(3u, "EventCollectorEx::ThreadWork, Running collect session: " + stopwatch.Elapsed);
					// Results are read only after Run returns, one report per task name collected
					// above.
					foreach (string item in list)
					{
						ParseRunCount(collectSession, item, taskInfo, Repository, ShortTermRepository);
					}
				}
				catch (Exception ex)
				{
					Tracer.TraceError(0u, "EventCollectorEx::ThreadWork, general error " + ex);
					// A failure anywhere before or during the run yields a single report for the
					// server with error code -1 and event log "none".
					CollectReportEx report = new CollectReportEx
					{
						m_strServer = taskInfo.ServerName,
						m_iErrorCode = -1,
						m_strEventLog = "none",
						m_strErrorText = ex.Message
					};
					SaveReportToReport(report);
				}
			}
			finally
			{
				traceMessage = "[Thread]Scan for ";
				string server2 = taskInfo.ServerName;
				traceMessage = traceMessage + server2 + " - stopped at " + DateTime.Now.ToLongTimeString();
				Tracer.TraceInfo(0u, traceMessage);
				Marshal.ReleaseComObject(collectSession);
				Marshal.ReleaseComObject(@class);
				// Disposing the job releases its filters COM object, so a job cannot be collected
				// twice.
				taskInfo.Dispose();
			}
		}

		/// <summary>
		/// Maps the mode from GetAgentStateFromGPO: Undef gives null, meaning do not collect; True
		/// and False give the agent flag.
		/// </summary>
		private bool? GetUseAgents(CollectJob task)
		{
			CollectMode collectMode = GetAgentStateFromGPO(task.ServerName, task.UseAgents);
			if (collectMode == CollectMode.Undef)
			{
				Tracer.TraceInfo(0u, $"Agents use is restricted by GPO for server '{task.ServerName}'");
				return null;
			}
			if (collectMode == CollectMode.True)
			{
				Tracer.TraceInfo(0u, $"Agents use is allwed by GPO for server '{task.ServerName}'");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads EllavanUseAgentCollection.cfg from the executable's folder. Each line has the
		/// form "server=value", is matched without regard to case, and lines starting with '#' are
		/// ignored. The first matching line wins; an unknown value keeps the caller's default.
		/// </summary>
		private CollectMode GetAgentStateFromGPO(string server, bool useAgentCollection)
		{
			// The config file is looked up next to the running executable, not in the working
			// directory.
			string fileName = Process.GetCurrentProcess().MainModule.FileName;
			fileName = fileName.Remove(fileName.LastIndexOf("\\"));
			fileName += "\\EllavanUseAgentCollection.cfg";
			CollectMode eBooleanState = useAgentCollection ? CollectMode.True : CollectMode.False;
			if (File.Exists(fileName))
			{
				// The do-while reads at least once; an empty file returns null from ReadLine,
				// which the emptiness check skips.
				StreamReader streamReader = new StreamReader(fileName, Encoding.Default);
				string value;
				do
				{
					value = streamReader.ReadLine();
					if (!string.IsNullOrEmpty(value))
					{
						value = value.Trim();
						if (value.Length > 0 && value[0] != '#')
						{
							char[] separator = new char[1] { '=' };
							// Neither side of '=' is trimmed, so "srv = true" does not match
							// server "srv" because the key is "srv ". In "a=b=c" only "b" is read
							// as the value.
							string[] array = value.Split(separator);
							if (array.Length >= 2 && string.Compare(array[0], server, true) == 0)
							{
								string text = array[1];
								if (string.Compare(text, "false", true) == 0)
								{
									eBooleanState = CollectMode.False;
								}
								else if (string.Compare(text, "true", true) == 0)
								{
									eBooleanState = CollectMode.True;
								}
								else if (string.Compare(text, "undef", true) == 0)
								{
									eBooleanState = CollectMode.Undef;
								}
								// The loop stops at the first line naming the server even when its
								// value is not one of the three known words.
								break;
							}
						}
					}
				}
				while (!streamReader.EndOfStream);
				streamReader.Close();
			}
			return eBooleanState;
		}

		/// <summary>
		/// Builds the committed task description string that the session's AddTask accepts. Its
		/// start position comes from the files already in the full repository, and its output goes
		/// to the short-term folder.
		/// </summary>
		private static string CreateTaskDescription(string Repository, string ShortTermRepository, EventCollectorLib.EventLog evLog, CollectJob taskInfo)
		{
			uint lastRecordIndex;
			uint firstRecordOrderNumber;
			FillPositionForLogAndCreateFolders(Repository, evLog, taskInfo, out lastRecordIndex, out firstRecordOrderNumber);
			Tracer.TraceInfo(10u, $"(For log {evLog.Name} FirstPosition:{firstRecordOrderNumber})");
			ITaskConfig taskConfig = new TaskConfigClass();
			try
			{
				taskConfig.CollectEventResources(true);
				taskConfig.ResolveComputerName(true);
				// The log is identified in output file names by its hash code from
				// LogsInfoManager, the same hash used when matching repository files.
				taskConfig.UseCompactLogName(LogsInfoManager.LogsInfo.GetHashCode(evLog.Name));
				taskConfig.ResolveSIDs = true;
				taskConfig.SetSavePath(ShortTermRepository);
				taskConfig.SetEventLog(evLog.Name);
				taskConfig.SetLastPosition(firstRecordOrderNumber, lastRecordIndex);
				// The filter text is used only when the job's filters have UseFilter set;
				// otherwise the task collects without a filter.
				taskConfig.SetFilter(taskInfo.CollectFilters.UseFilter ? ((IECFilters)taskInfo.CollectFilters).ToString() : string.Empty);
				taskConfig.SeekLastFirstRun = false;
				taskConfig.PreferredAPI = 1;
				return taskConfig.Commit();
			}
			finally
			{
				// Commit has already produced the return value before the config object is
				// released here.
				Marshal.ReleaseComObject(taskConfig);
			}
		}

		/// <summary>
		/// Turns one task result into a CollectReportEx and moves the produced files into the full
		/// repository. Any exception is traced and no report is saved for that task.
		/// </summary>
		private void ParseRunCount(CollectSession session, string taskName, CollectJob taskInfo, string relativePathFull, string relativePathShort)
		{
			ITaskResult taskResult = new TaskResultClass();
			try
			{
				taskResult.Init(session.GetTaskResult(taskName));
				CollectReportEx collectReportEx = new CollectReportEx();
				collectReportEx.m_bLastEventFound = taskResult.LastEventFound;
				collectReportEx.m_iErrorCode = taskResult.ErrorCode;
				collectReportEx.m_strErrorText = taskResult.ErrorText.Trim();
				collectReportEx.m_strEventFileName = taskResult.EventFileName.Trim();
				collectReportEx.m_strEventLog = taskResult.EventLog.Trim();
				collectReportEx.m_strServer = taskInfo.ServerName.Trim();
				collectReportEx.m_strWarning = taskResult.Warning.Trim();
				collectReportEx.m_tm = DateTime.Now;
				CollectReportEx collectReportEx2 = collectReportEx;
				if (taskResult.ComputerInfo != null)
				{
					collectReportEx2.m_osInfo.Domain = taskResult.ComputerInfo.Domain;
					collectReportEx2.m_osInfo.FullName = taskResult.ComputerInfo.FullName;
					collectReportEx2.m_osInfo.Type = taskResult.ComputerInfo.Type;
					collectReportEx2.m_osInfo.VersionMajor = taskResult.ComputerInfo.VersionMajor;
					collectReportEx2.m_osInfo.VersionMinor = taskResult.ComputerInfo.VersionMinor;
				}
				// Files are moved only when a file was produced and the short-term and full
				// folders differ, compared without regard to case.
				if (!string.IsNullOrEmpty(collectReportEx2.m_strEventFileName) && !relativePathFull.Equals(relativePathShort, StringComparison.OrdinalIgnoreCase))
				{
					using (new ImpersonationContext(taskInfo.FileImpersonationToken))
					{
						string shortEventFile = Path.Combine(relativePathShort, collectReportEx2.m_strEventFileName);
						string fullEventFile = Path.Combine(relativePathFull, collectReportEx2.m_strEventFileName);
						// The companion file shares the event file's name with ".nma" in place of
						// ".evt", e.g. "x.evt" pairs with "x.nma".
						string nmaFileName = collectReportEx2.m_strEventFileName.Replace(".evt", ".nma");
						string shortNmaFile = Path.Combine(relativePathShort, nmaFileName);
						string fullNmaFile = Path.Combine(relativePathFull, nmaFileName);
						try
						{
							// An existing file in the full repository is never overwritten; the
							// new short-term copy is then removed by the finally block below.
							if (!File.Exists(fullEventFile))
							{
								File.Move(shortEventFile, fullEventFile);
							}
							if (File.Exists(shortNmaFile) && !File.Exists(fullNmaFile))
							{
								File.Move(shortNmaFile, fullNmaFile);
							}
						}
						finally
						{
							// Whether or not the moves succeed, no copy is left in the short-term
							// folder.
							if (File.Exists(shortEventFile))
							{
								File.Delete(shortEventFile);
							}
							if (File.Exists(shortNmaFile))
							{
								File.Delete(shortNmaFile);
							}
						}
					}
				}
				// Reached only if the file handling did not throw, so a failed move means no
				// report for this log.
				SaveReportToReport(collectReportEx2);
			}
			catch (Exception ex)
			{
				Tracer.TraceError(0u, $"(Error In ParseRunCount - event: {ex})");
			}
			finally
			{
				Marshal.ReleaseComObject(taskResult);
			}
		}

		/// <summary>
		/// Prepares the start position for one log. The defaults are first order number 0 and last
		/// index uint.MaxValue, which remain unless GetLastStoredEvent changes them through its ref
		/// parameters. The repository folder is created if missing.
		/// </summary>
		private static void FillPositionForLogAndCreateFolders(string repository, EventCollectorLib.EventLog eventLog, CollectJob taskInfo, out uint LastRecordIndex, out uint firstRecordOrderNumber)
		{
			LastRecordIndex = uint.MaxValue;
			firstRecordOrderNumber = 0u;
			if (!Directory.Exists(repository))
			{
				Directory.CreateDirectory(repository);
			}
			// Only .evt files directly in the server folder are considered; subfolders are
			// ignored.
			List<string> list = new List<string>(Directory.GetFiles(repository, "*.evt", SearchOption.TopDirectoryOnly));
			string randomAccessFileName = ".\\";
			string hashCode = LogsInfoManager.LogsInfo.GetHashCode(eventLog.Name);
			for (int i = 0; i < list.Count; i++)
			{
				string fileName = Path.GetFileName(list[i]);
				string[] array = SafeRepository.TryParse1(fileName);
				// Files whose parsed name begins with this log's hash are rewritten as a relative
				// name under ".\\". All other files keep their full path in the list passed on
				// below.
				if (array != null && StringComparer.OrdinalIgnoreCase.Equals(array[0], hashCode))
				{
					list[i] = randomAccessFileName + "\\" + fileName;
				}
			}
			Repository.GetLastStoredEvent(repository, randomAccessFileName, hashCode, ref firstRecordOrderNumber, ref LastRecordIndex, false, list);
		}
	}
}
