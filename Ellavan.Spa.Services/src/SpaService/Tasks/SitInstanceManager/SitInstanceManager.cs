/*
 * Runs one state-in-time snapshot collection for a managed instance on a background thread and
 * tracks its lifecycle through a shared status provider. StartCollect records Running under
 * m_syncObject, stores the collect period and starts a thread that runs StartInstance.
 * CancelCollect moves the stored state toward Canceling or Cancelled and signals the
 * CancellationTokenSource whose token StartInstance passes to the cleanup callback and to the
 * collector. StartInstance builds a snapshot in a temporary folder, processes it, moves it into
 * SitDataPath and then records Completed, Cancelled or Failed. Every state write goes through
 * m_managerProvider while m_syncObject is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Services.SpaService.Properties;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Spa.Sit.GroupMembers;
using Ellavan.Spa.Sit.Snapshot.Processor;
using IStateInTimeService = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
	public class SitInstanceManager : IDisposable
	{
		private readonly IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration> m_service;

		private readonly ICollectStatus m_status;

		/// <summary>
		/// Receives the collect period from each StartCollect call before the worker thread starts.
		/// </summary>
		private readonly IHolder<TimeSpan> m_wrapperCollectBeanCollectTime;

		private readonly IProvider<LogEventLevel> m_wrapperGlobalCollectSatus;

		private readonly ISitInstanceManagerStatusProvider m_managerProvider;

		private readonly IConsoleConfiguration m_configuration;

		/// <summary>
		/// Replaced on every start and null until the first one, which is why CancelCollect uses a
		/// null-conditional call.
		/// </summary>
		private CancellationTokenSource m_tokenSource;

		private IManagedObjectConfiguration m_instance;

		/// <summary>
		/// Stays false until the first GetTaskState call, so that call alone takes the provider's
		/// initial-state path.
		/// </summary>
		private bool m_initialStatusState;

		private Func<bool> m_itemPredicate;

		/// <summary>
		/// Called with the cancellation token at the start of each collection, before the instance
		/// configuration is refreshed.
		/// </summary>
		private Action<CancellationToken> m_itemCleanup;

		/// <summary>
		/// Volatile so that reads from other threads see the latest value; GetAvailableSnapshots
		/// leaves out any file path equal to it.
		/// </summary>
		private volatile string m_currentSnapShot;

		private readonly ILog m_log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Guards the read-then-write of the task state so that concurrent start and cancel calls
		/// cannot interleave between the check and the update.
		/// </summary>
		private readonly object m_syncObject = new object();

		public SitInstanceManager(IConsoleConfiguration configuration, IManagedObjectConfiguration instance, IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration> service, ICollectStatus status, IHolder<TimeSpan> collectTime, IProvider<LogEventLevel> collectStatusLevel, ISitInstanceManagerStatusProvider managerProvider, Func<bool> itemPredicate, Action<CancellationToken> itemCleanup)
		{
			m_configuration = configuration;
			m_service = service;
			m_status = status;
			m_wrapperCollectBeanCollectTime = collectTime;
			m_wrapperGlobalCollectSatus = collectStatusLevel;
			m_managerProvider = managerProvider;
			m_itemPredicate = itemPredicate;
			m_itemCleanup = itemCleanup;
			m_initialStatusState = false;
			m_instance = instance;
			m_currentSnapShot = string.Empty;
		}

		public LogEventLevel GetCollectStatusLevel()
		{
			return m_wrapperGlobalCollectSatus.Get();
		}

		public List<string> GetAvailableSnapshots()
		{
			List<string> result = new List<string>();
			// Returns an empty list when SitDataPath does not exist; only files are listed, not
			// subdirectories.
			if (Directory.Exists(((ICommonConfiguration)m_configuration).SitDataPath))
			{
				string[] files = Directory.GetFiles(((ICommonConfiguration)m_configuration).SitDataPath);
				foreach (string file in files)
				{
					if (string.Compare(file, m_currentSnapShot) != 0)
					{
						result.Add(file);
					}
				}
			}
			return result;
		}

		public bool StartCollect(SitConfiguration sitConfiguration)
		{
			try
			{
				// The state check and the switch to Running happen under one lock, so of two
				// concurrent callers only one passes and starts a thread.
				lock (m_syncObject)
				{
					InstanceTaskStates state = m_managerProvider.GetState().State;
					if (state == InstanceTaskStates.Running || state == InstanceTaskStates.Waiting || state == InstanceTaskStates.Canceling)
					{
						// A collection that is already active counts as a successful start, and no
						// second thread is created.
						return true;
					}
					m_managerProvider.SetState(InstanceTaskStates.Running);
				}
				m_wrapperCollectBeanCollectTime.Set(sitConfiguration.CollectPeriod);
				// Any exception thrown while the thread is being created lands in the catch below
				// and marks the task Failed.
				StartInstanceTask(sitConfiguration, m_instance);
				return true;
			}
			catch (Exception exception)
			{
				m_log.Error(exception);
				lock (m_syncObject)
				{
					m_managerProvider.SetState(InstanceTaskStates.Failed);
				}
				return false;
			}
		}

		public bool CancelCollect()
		{
			bool retVal = false;
			try
			{
				lock (m_syncObject)
				{
					InstanceTaskStates state = m_managerProvider.GetState().State;
					// Active states become Canceling and the worker thread later records
					// Cancelled; Idle is left as it is, and any finished state (Completed, Failed,
					// Cancelled) is rewritten as Cancelled.
					if (state == InstanceTaskStates.Running || state == InstanceTaskStates.Waiting || state == InstanceTaskStates.Canceling)
					{
						m_managerProvider.SetState(InstanceTaskStates.Canceling);
					}
					else if (state != InstanceTaskStates.Idle)
					{
						m_managerProvider.SetState(InstanceTaskStates.Cancelled);
					}
				}
				// The token is signalled even when no collection is running; it is harmless if the
				// worker has already finished.
				m_tokenSource?.Cancel();
				retVal = true;
				return retVal;
			}
			catch (Exception exception)
			{
				m_log.Error(exception);
				lock (m_syncObject)
				{
					m_managerProvider.SetState(InstanceTaskStates.Failed);
				}
				return false;
			}
		}

		public InstanceTaskStates GetTaskState()
		{
			InstanceTaskStates retVal;
			lock (m_syncObject)
			{
				// The first query goes through GetInitialState, which turns a stored Running or
				// Waiting into Failed and Canceling into Cancelled; later queries read the stored
				// state as it is.
				retVal = (m_initialStatusState ? m_managerProvider.GetState() : m_managerProvider.GetInitialState()).State;
			}
			m_initialStatusState = true;
			return retVal;
		}

		public void Dispose()
		{
			// Disposing the manager signals cancellation to a collection that is still running,
			// but does not wait for its thread to end.
			CancelCollect();
		}

		private void StartInstanceTask(SitConfiguration sitConfiguration, IManagedObjectConfiguration instance)
		{
			m_tokenSource = new CancellationTokenSource();
			System.Threading.Thread thread = new System.Threading.Thread(delegate()
			{
				StartInstance(sitConfiguration, instance);
			});
			thread.Start();
		}

		private void StartInstance(SitConfiguration sit, IManagedObjectConfiguration instance)
		{
			string snapShotName = null;
			string tmpSnapShotName = null;
			ImpersonationToken token = null;
			try
			{
				m_status.NotifyCollectionStarted();
				lock (m_syncObject)
				{
					// The state is Running while the thread is being started and becomes Waiting
					// once the worker is actually running.
					m_managerProvider.SetState(InstanceTaskStates.Waiting);
				}
				// For a TempDataPath of C:\Temp these are C:\Temp\sit\Sit and C:\Temp\sit\Sit.tmp;
				// both are emptied first so that leftovers from an earlier run do not mix into
				// this snapshot.
				snapShotName = GetSnapshotPath(((ICommonConfiguration)m_configuration).TempDataPath);
				tmpSnapShotName = GetTemporarySnapshotPath(((ICommonConfiguration)m_configuration).TempDataPath);
				CleanDir(snapShotName);
				CleanDir(tmpSnapShotName);
				m_itemCleanup(m_tokenSource.Token);
				instance.UpdateConfiguration();
				// One UTC timestamp names both the final shard and the temporary shard, so the
				// moved entry keeps the same name.
				DateTime timeset = DateTime.UtcNow;
				m_log.Info($"Start collecting samples for SharePoint audit data in Time In Site. Top time boundary for collecting samples is {timeset}.");
				string newSnapShotShardFileName = GetSnapShotShardFileName(snapShotName, timeset);
				string tmpSnapShotShardFileName = GetSnapShotShardFileName(tmpSnapShotName, timeset);
				CreateDirectory(((ICommonConfiguration)m_configuration).SitDataPath);
				// Creates the shard folder under the snapshot path and the root of the temporary
				// snapshot path.
				CreateDirectory(newSnapShotShardFileName, tmpSnapShotName);
				m_log.Info("Temporary folder used for Time In Site snapshot generation: " + tmpSnapShotName + ", the temporary snapshot will be moved to " + snapShotName + " upon successful collection");
				// When AD is resolved on the agent side, no token is created and token stays null;
				// it is used only by the local lookup.
				if (!sit.ResolveAdOnAgent)
				{
					token = PrepareImpersonationAccount(instance.Account);
				}
				using (IGroupMembersPagedAsyncLookup groupMembers = GetSitGroupMembersLookupPaged(instance, sit, token, m_log))
				{
					using (ISitCollector collector = SitCollectorFactory.GetSitCollector(newSnapShotShardFileName, tmpSnapShotShardFileName, m_service.Create(instance), groupMembers, sit, instance, m_status, m_tokenSource.Token, m_log))
					{
						m_log.Info("Start collecting SharePoint audit data to Time In Site snapshot");
						// Collect is expected to throw OperationCanceledException when the token
						// is signalled, which leads to the first catch block below.
						collector.Collect();
					}
				}
				m_log.Info("Start Sharded Snapshot processing");
				// The temporary shard is processed first and then moved to SitDataPath under its
				// own file name, so a snapshot reaches that folder only after both steps succeed.
				MarkAsCompleted(tmpSnapShotShardFileName);
				MoveShardedSnapshotToEndPoint(tmpSnapShotShardFileName, ((ICommonConfiguration)m_configuration).SitDataPath);
				CleanDir(snapShotName);
				CleanDir(tmpSnapShotName);
				lock (m_syncObject)
				{
					m_managerProvider.SetState(InstanceTaskStates.Completed);
				}
			}
			catch (OperationCanceledException)
			{
				try
				{
					m_log.Info("The snapshot collection was cancelled");
					CancelCleanup(snapShotName, tmpSnapShotName);
					lock (m_syncObject)
					{
						m_managerProvider.SetState(InstanceTaskStates.Cancelled);
					}
				}
				catch (Exception exception3)
				{
					m_log.Error($"Failed to clean up temporary snapshot files after collection was cancelled: {exception3}");
				}
			}
			catch (Exception exception)
			{
				m_log.Error($"Collection of SharePoint audit data to Time In Site snapshot failed:{Environment.NewLine}{exception}");
				// Only the temporary folder is cleaned here; the failure message is also recorded
				// in the collect status.
				CancelCleanup(snapShotName, tmpSnapShotName);
				m_status.AddCollectFailed(exception.Message);
				lock (m_syncObject)
				{
					m_managerProvider.SetState(InstanceTaskStates.Failed);
				}
			}
			finally
			{
				// Runs on every path, so each NotifyCollectionStarted is matched by a finish
				// notification and the impersonation token is released.
				m_status.NotifyCollectFinished();
				token?.Dispose();
			}
		}

		private void MarkAsCompleted(string path)
		{
			m_log.Info("Processing sharded sit");
			// Runs the snapshot processor over the temporary shard path.
			PathSnapshotProcessor sp = new PathSnapshotProcessor(path, new IdleContextLock<string>());
			sp.Process();
			m_log.Info("Sit processing ended");
		}

		private IGroupMembersPagedAsyncLookup GetSitGroupMembersLookupPaged(IManagedObjectConfiguration instance, SitConfiguration sit, ImpersonationToken token, ILog log)
		{
			// When AD is not resolved on the agent, lookups go to the machine that hosts the
			// SharePoint data service, and each lookup action runs inside an impersonation context
			// built from the token, which is disposed after the action.
			if (!sit.ResolveAdOnAgent)
			{
				string machineName;
				using (CustomResourceWrapper<ISharePointDataService> wrType = ServiceHelper.GetSharePointServiceProvider(instance).GetDataService())
				{
					machineName = ((WrapperTemplate<ISharePointDataService>)(object)wrType).Get().GetServiceMachineName();
				}
				Action<Action> f = delegate(Action action)
				{
					using ImpersonationContext context = new ImpersonationContext(token);
					action();
				};
				return new GroupMembersPagedAsyncLookup(machineName, f);
			}
			// Otherwise the SharePoint-side group membership service is queried through a client
			// wrapper, and no impersonation is used.
			return new GroupMembersPagedAsyncLookupSpSide(new GroupMembershipServiceClientWrapper(ServiceHelper.GetGroupMembershipServiceProvider(instance), 50, 500, log));
		}

		private ImpersonationToken PrepareImpersonationAccount(Account instanceAccount)
		{
			// The account's user name is split into domain and user parts before the logon token
			// is created.
			ImpersonateHelper.SplitDomain(instanceAccount.UserName, out var domain, out var userName);
			return ImpersonateHelper.CreateImpersonationToken(userName, domain, instanceAccount.Password);
		}

		private void MoveShardedSnapshotToEndPoint(string tmpSnapShotName, string newSnapshotPath)
		{
			string destination = Path.Combine(newSnapshotPath, Path.GetFileName(tmpSnapShotName));
			File.Move(tmpSnapShotName, destination);
		}

		private static void CreateDirectory(string dirName)
		{
			if (!Directory.Exists(dirName))
			{
				DirectoryInfo directoryInfo = Directory.CreateDirectory(dirName);
			}
		}

		private static void CreateDirectory(string newSnapshotPath, string tmpSnapShotName)
		{
			CreateDirectory(newSnapshotPath);
			CreateDirectory(tmpSnapShotName);
		}

		private void CancelCleanup(string snapShotPath, string tempSnapShotPath)
		{
			// A null or empty path means the failure happened before the paths were computed, so
			// there is nothing to clean.
			if (!string.IsNullOrEmpty(tempSnapShotPath))
			{
				CleanDir(tempSnapShotPath);
			}
		}

		/// <summary>
		/// Empties a folder but keeps the folder itself: subfolders are deleted recursively and
		/// then files are deleted. A missing folder is ignored. Errors are logged and added as a
		/// collect warning rather than thrown, so a failed cleanup never aborts or fails the
		/// collection.
		/// </summary>
		private void CleanDir(string directory)
		{
			try
			{
				if (!Directory.Exists(directory))
				{
					return;
				}
				string[] dirs = Directory.GetDirectories(directory);
				for (int i = 0; i < dirs.Length; i++)
				{
					string val = dirs[i];
					Directory.Delete(val, recursive: true);
				}
				dirs = Directory.GetFiles(directory);
				for (int i = 0; i < dirs.Length; i++)
				{
					string val = dirs[i];
					File.Delete(val);
				}
			}
			catch (Exception exception)
			{
				string errorMessageDetailed = string.Format(Resources.FailedToCleanTemporaryFolderFormat, directory, Environment.NewLine, exception);
				string warningMessageShort = string.Format(Resources.FailedToCleanTemporaryFolderFormat, directory, Environment.NewLine, exception.Message);
				m_log.Error(errorMessageDetailed);
				m_status.AddCollectWarning(warningMessageShort);
			}
		}

		private static string GetSnapShotShardFileName(string snapshot, DateTime timestamp)
		{
			// Appends the timestamp's universal-time string as a child of the snapshot folder,
			// separated by a backslash.
			return snapshot + "\\" + DateTimeHelper.ConvertToUniversalTimeZoneString(timestamp);
		}

		private static string GetSnapshotPath(string tempDir)
		{
			string[] array = new string[5]
			{
				tempDir,
				"\\",
				"sit",
				"\\",
				"Sit"
			};
			return string.Concat(array);
		}

		private static string GetTemporarySnapshotPath(string tempDir)
		{
			string[] array = new string[5]
			{
				tempDir,
				"\\",
				"sit",
				"\\",
				"Sit.tmp"
			};
			return string.Concat(array);
		}
	}
}
