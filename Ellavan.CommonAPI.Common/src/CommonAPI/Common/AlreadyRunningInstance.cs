/*
 * Detects another running instance by trying to open an existing named mutex. If that fails, it
 * creates the mutex itself, owned by this thread, so later checks find it. Dispose releases the
 * mutex only when this instance created it.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Ellavan.CommonAPI.Common
{
	public class AlreadyRunningInstance : IDisposable
	{
		private Mutex _mutex;
		private readonly string _mutexName;
		private bool _isMutexCreated;

		public AlreadyRunningInstance(string mutexName)
		{
			_mutexName = mutexName;
		}

		public bool IsAlreadyRunning()
		{
			try
			{
				// Any failure to open, not only a missing mutex, is treated as no other instance
				// running.
				_mutex = Mutex.OpenExisting(_mutexName);
				return true;
			}
			catch (Exception)
			{
				CreateMutex();
				return false;
			}
		}

		private void CreateMutex()
		{
			MutexSecurity mutexSecurity = new MutexSecurity();
			mutexSecurity.AddAccessRule(GetFullControlForEveryOneMutexAccessRule());
			_mutex = new Mutex(true, _mutexName, out _isMutexCreated, mutexSecurity);
			_mutex.WaitOne();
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

		public void Dispose()
		{
			if (_isMutexCreated)
				_mutex?.ReleaseMutex();
		}
	}
}
