using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Ellavan.Addons.Common
{
	public static class SynchronizationHelper
	{
		/// <summary>
		/// Prefixes "Global\", so a name of "Sync" becomes "Global\Sync" and is seen across all
		/// sessions.
		/// </summary>
		public static string CreateGlobalWaitHandleName(string mutexName)
		{
			return string.Format("Global\\{0}", mutexName);
		}

		/// <summary> This will run the method under a named mutex which will only allow 1
		/// to proceed and execution at a time, recoverable from AbandonedMutexException </summary>
		/// <param name="action"> The action to execute </param>
		/// <param name="mutexName"> This name is a system wide, not just your process. Some people 
		/// recommend using guid in name. </param>
		/// <param name="throwOnError"> whether to throw exception on error if true or 
		/// swallow exception and not fail if false </param>
		public static void SynchronousRun(Action action, string mutexName, bool throwOnError = false)
		{
			SynchronousRun(action, mutexName, TimeSpan.FromDays(1), throwOnError);
		}

		/// <summary>
		/// With throwOnError false, a timeout or an exception from the action is swallowed, and the
		/// caller cannot tell whether the action ran.
		/// </summary>
		public static void SynchronousRun(Action action, string mutexName, TimeSpan timeout, bool throwOnError = false)
		{
			Mutex syncMutex = null;
			bool acquired = false;
			try
			{
				syncMutex = new Mutex(false, mutexName);
				syncMutex = CreateAllowEveryoneMutex(mutexName);
				// An abandoned mutex still counts as acquired, so the action runs even if a
				// previous holder died mid-work.
				if (!WaitOneAbandonSafe(syncMutex, timeout))
					throw new TimeoutException();
				// Set only after the wait, so the finally block never releases a mutex this thread
				// does not own.
				acquired = true;
				action();
			}
			catch (Exception)
			{
				if (throwOnError)
					throw;
			}
			finally
			{
				if (syncMutex != null && acquired)
					syncMutex.ReleaseMutex();
			}
		}

		public static void WaitOneAbandonSafe(Mutex waitHandle)
		{
			try
			{
				bool ok = waitHandle.WaitOne();
			}
			catch (AbandonedMutexException)
			{
				;
			}
		}

		/// <summary>
		/// Returns true on AbandonedMutexException because the wait then grants ownership to this
		/// thread.
		/// </summary>
		public static bool WaitOneAbandonSafe(WaitHandle waitHandle, TimeSpan timeout)
		{
			try
			{
				return waitHandle.WaitOne(timeout);
			}
			catch (AbandonedMutexException)
			{
				return true;
			}
		}

		/// <summary>
		/// Creates a systemwide named mutex.
		/// </summary>
		/// <param name="name">Global mutex gets named 'Global\\name'</param>
		public static Mutex CreateAllowEveryoneMutex(string name)
		{
			return new Mutex(false, name, out bool createdNew, CreateMutexSecurity());
		}

		/// <summary>
		/// Creates a systemwide named mutex.
		/// </summary>
		/// <param name="name">Global mutex gets named 'Global\\name'</param>
		public static Mutex CreateAllowEveryoneMutex(string name, out bool createdNew)
		{
			return new Mutex(false, name, out createdNew, CreateMutexSecurity());
		}

		/// <summary>
		/// Grants full control to the world SID so processes under other accounts can open the same
		/// named mutex.
		/// </summary>
		private static MutexSecurity CreateMutexSecurity()
		{
			var mutexSecurity = new MutexSecurity();
			MutexAccessRule accessRule = GetFullControlForEveryOneMutexAccessRule();
			mutexSecurity.AddAccessRule(accessRule);
			return mutexSecurity;
		}

		private static MutexAccessRule GetFullControlForEveryOneMutexAccessRule()
		{
			var mutexAccessRule = new MutexAccessRule(
				new SecurityIdentifier(WellKnownSidType.WorldSid, null),
				MutexRights.FullControl,
				AccessControlType.Allow
			);
			return mutexAccessRule;
		}

		public static SemaphoreSecurity CreateSemaphoreSecurityFullControlEveryone()
		{
			SemaphoreSecurity result = new SemaphoreSecurity();
			result.AddAccessRule(CreateSemaphoreAccessRuleFullControlEveryone());
			return result;
		}

		public static SemaphoreAccessRule CreateSemaphoreAccessRuleFullControlEveryone()
		{
			return new SemaphoreAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), SemaphoreRights.FullControl, AccessControlType.Allow);
		}

		/// <summary>
		/// The access rule is applied after the event is opened or created, so it replaces whatever
		/// security an existing event had.
		/// </summary>
		public static EventWaitHandle CreateEvent(string name, bool initialState, EventResetMode mode)
		{
			EventWaitHandle result = new EventWaitHandle(initialState, mode, name);
			EventWaitHandleSecurity eventWaitHandleSecurity = new EventWaitHandleSecurity();
			EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(
				new SecurityIdentifier(WellKnownSidType.WorldSid, null),
				EventWaitHandleRights.FullControl,
				AccessControlType.Allow
			);
			eventWaitHandleSecurity.AddAccessRule(rule);
			result.SetAccessControl(eventWaitHandleSecurity);
			return result;
		}
	}
}
