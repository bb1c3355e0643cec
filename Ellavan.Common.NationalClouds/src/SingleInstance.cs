using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Ellavan.Common.NationalClouds;

internal static class SingleInstance
{
	public static string FormatMutexName(string ownerTypeName)
	{
		string result = string.Format(
							SR.GetString(SR.MutexNameTemplate), ownerTypeName);
		return result;
	}

	/// <summary>
	/// Wraps an action in an inter-process critical section.
	/// </summary>
	/// <param name="action">action to execute</param>
	/// <param name="mutexName">name of a criticall section</param>
	public static void RunSingleInstance(Action action, string mutexName)
	{
		// These two checks throw before any lock work starts.
		ArgumentValidator.ThrowIfNull(action, SR.GetString(SR.Action));
		ArgumentValidator.ThrowIfNullOrEmpty(mutexName, SR.GetString(SR.MutexName));
		// Waits with no time limit.
		RunSingleInstance(action, mutexName, Timeouts.InfiniteTimeout);
	}

	/// <summary>
	/// Wraps an action in an inter-process critical section.
	/// </summary>
	/// <param name="action">action to execute</param>
	/// <param name="mutexName">name of a critical section</param>
	/// <param name="timeout">defines time to wait for acquiring a lock. If it expires, the failure is logged and the action is not run</param>
	public static void RunSingleInstance(Action action, string mutexName, TimeSpan timeout)
	{
		ArgumentValidator.ThrowIfNull(action, "action");
		ArgumentValidator.ThrowIfNullOrEmpty(mutexName, "mutexName");
		Mutex mutex = null;
		bool acquired = false;

		try
		{
			mutex = new Mutex(false,
								   mutexName);
			mutex = CreateSecureMutex(mutexName);

			Trace.TraceInformation(SR.GetString(SR.AcquiringLockTemplate), mutexName ?? String.Empty);

			if (!WaitForMutex(mutex, timeout))
			{
				Trace.TraceError(SR.GetString(SR.LockAcquisitionFailed));
				// Caught just below, so a timeout is only logged and the action does not run.
				throw new Exception(Messages.GetMutexTimeoutMessage());
			}
			acquired = true;

			Trace.TraceInformation(SR.GetString(SR.LockAkquired), mutexName ?? String.Empty);
			action();
		}
		catch (Exception error)
		{
			Trace.TraceError(SR.GetString(SR.LockFail), mutexName ?? String.Empty, error);
		}
		finally
		{
			// The mutex is released only when this thread owns it. ReleaseMutex from a non-owner
			// throws.
			if (mutex != null && acquired)
			{
				mutex.ReleaseMutex();
			}
		}
	}

	/// <summary>
	/// Waits indefinitely until a lock can be obtained.
	/// </summary>
	/// <param name="mutex">lock instance</param>
	public static void WaitForMutex(Mutex mutex)
	{
		try
		{
			mutex.WaitOne();
		}
		catch (AbandonedMutexException)
		{
			// The abandoned mutex is now owned by this thread, so the wait still counts as
			// acquired.
			Trace.TraceInformation(SR.GetString(SR.PreviousProcessAbandonedMutex));
		}
	}

	/// <summary>
	/// Waits for a period until a lock can be obtained.
	/// </summary>
	/// <param name="handle">lock handle</param>
	/// <param name="timeout">time to wait</param>
	/// <returns>indicates whether lock was obtained</returns>
	public static bool WaitForMutex(WaitHandle handle, TimeSpan timeout)
	{
		try
		{
			return handle.WaitOne(timeout);
		}
		catch (AbandonedMutexException)
		{
			Trace.TraceInformation(SR.GetString(SR.PreviousProcessAbandonedMutex));
			// An abandoned mutex passes ownership to this thread, so it counts as acquired. Data
			// guarded by the lock may be inconsistent.
			return true;
		}
	}

	public static Mutex CreateSecureMutex(String name)
	{
		Mutex mutex = new Mutex(false, name);
		// Grants the Everyone SID full control, so processes running under other accounts can open
		// the same named mutex.
		MutexSecurity accessControl = new MutexSecurity();
		MutexAccessRule rule = CreateWorldAccessRule();
		accessControl.AddAccessRule(rule);
		mutex.SetAccessControl(accessControl);
		return mutex;
	}

	private static MutexAccessRule CreateWorldAccessRule()
	{
		return new MutexAccessRule(
						new SecurityIdentifier(WellKnownSidType.WorldSid, null),
						MutexRights.FullControl,
						AccessControlType.Allow);
	}

	/// <summary>
	/// Creates a named semaphore that can be accessed by all users.
	/// </summary>
	/// <param name="initialCount">number of available slots on this semaphore</param>
	/// <param name="maximumCount">maximum number of available slots</param>
	/// <param name="name">a name to be used by different processes to share a semaphore</param>
	/// <returns>created semaphore</returns>
	public static Semaphore CreateSecureSemaphore(int initialCount, int maximumCount, String name)
	{
		Semaphore mutex = new Semaphore(initialCount, maximumCount, name);
		SemaphoreSecurity accessControl = new SemaphoreSecurity();
		// As with the mutex, every account may open and use this semaphore.
		accessControl.AddAccessRule(new SemaphoreAccessRule(
										new SecurityIdentifier(WellKnownSidType.WorldSid, null),
										SemaphoreRights.FullControl,
										AccessControlType.Allow));
		mutex.SetAccessControl(accessControl);
		return mutex;
	}

	/// <summary>
	/// Creates a world accessible event handle.
	/// </summary>
	/// <param name="eventName">name of the event accessible among different processes</param>
	/// <param name="initialState">the initial state of synchronization</param>
	/// <param name="resetMode">a reset method to be used by this event</param>
	/// <returns>created event handle</returns>
	public static EventWaitHandle CreateSecureEvent(String eventName, bool initialState, EventResetMode resetMode)
	{
		EventWaitHandle mutex = new EventWaitHandle(initialState, resetMode, eventName);
		EventWaitHandleSecurity accessControl = new EventWaitHandleSecurity();
		// Every account may open, signal and reset this event.
		EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(
										new SecurityIdentifier(WellKnownSidType.WorldSid, null),
										EventWaitHandleRights.FullControl,
										AccessControlType.Allow);
		accessControl.AddAccessRule(rule);
		mutex.SetAccessControl(accessControl);
		return mutex;
	}
}
