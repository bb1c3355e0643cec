/*
 * Watches an event handle whose numeric value comes from a process environment variable, and
 * invokes the registered exit callbacks once when that event is signaled. Start2 starts a new
 * thread that polls the event every 100 ms while _continue is set, and Stop clears the flag so the
 * loop ends within one poll. Callbacks can be added or removed from any thread without locks,
 * using compare-and-exchange on the delegate field.
 */
using System;
using System.Threading;
using Microsoft.Win32.SafeHandles;

internal sealed class ParentExitWatcher
{
	private volatile bool _continue;

	private EventHandler _callback;

	private readonly object _sync = new object();

	private static readonly TimeSpan _eventWaitTimeout = TimeSpan.FromMilliseconds(100.0);

	public void Start2()
	{
		System.Diagnostics.Trace.TraceInformation("The workflow is starting.");
		if (!_continue)
		{
			lock (_sync)
			{
				// The flag is set before the thread starts so the loop condition is already true
				// on its first check.
				_continue = true;
				new Thread(RunController).Start();
			}
		}
	}

	public void Stop()
	{
		System.Diagnostics.Trace.TraceInformation("The workflow is stopping.");
		_continue = false;
	}

	private void RunController()
	{
		try
		{
			System.Diagnostics.Trace.TraceInformation("Quering for the stop event object.");
			ManualResetEvent stopEvent = GetStopEvent();
			System.Diagnostics.Trace.TraceInformation("The waiting cycle has started.");
			// When the variable is absent the event is null, so the loop never runs and the thread
			// ends at once.
			while (_continue && stopEvent != null)
			{
				// The short timeout lets the loop notice Stop between waits; after a signal the
				// callbacks run once and the loop exits.
				if (stopEvent.WaitOne(_eventWaitTimeout))
				{
					System.Diagnostics.Trace.TraceInformation("Event object has been received.");
					_callback?.Invoke(this, EventArgs.Empty);
					break;
				}
			}
			System.Diagnostics.Trace.TraceInformation("The waiting cycle has ended.");
		}
		catch (Exception ex)
		{
			// Exceptions are traced here instead of escaping the thread, since an unhandled thread
			// exception would terminate the process.
			System.Diagnostics.Trace.TraceError("Auditing.Workflow service has failed: {0}", new object[1] { ex });
		}
	}

	private static ManualResetEvent GetStopEvent()
	{
		string handleValue = Environment.GetEnvironmentVariable(EmbeddedStringLoader.GetString(1873970390), EnvironmentVariableTarget.Process);
		System.Diagnostics.Trace.TraceInformation(EmbeddedStringLoader.GetString(1873970962), new object[1] { handleValue });
		if (handleValue == null)
		{
			return null;
		}
		if (!long.TryParse(handleValue, out long handle))
		{
			// A present but non-integer value is an error, with the raw value used as the message.
			throw new InvalidOperationException(handleValue);
		}
		ManualResetEvent stopEvent = null;
		try
		{
			// The handle is wrapped with ownsHandle false, so closing or disposing this event does
			// not release the underlying OS handle.
			stopEvent = new ManualResetEvent(false)
			{
				SafeWaitHandle = new SafeWaitHandle(new IntPtr(handle), false)
			};
			return stopEvent;
		}
		catch
		{
			if (stopEvent != null)
			{
				stopEvent.Close();
			}
			throw;
		}
	}

	public void AddExitHandler(EventHandler callback)
	{
		// Retries until no other thread changed _callback between the read and the swap, so
		// concurrent additions are not lost.
		EventHandler eventHandler = _callback;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, callback);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref _callback, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public void RemoveExitHandler(EventHandler callback)
	{
		// Uses the same compare-and-exchange loop as adding; removing a callback that is not
		// registered leaves the chain unchanged.
		EventHandler eventHandler = _callback;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, callback);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref _callback, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}
}
