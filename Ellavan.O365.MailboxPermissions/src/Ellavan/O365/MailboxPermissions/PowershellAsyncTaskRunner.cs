/*
 * Runs one action on a pooled PowerShell connection in the background and lets the caller block
 * until it finishes. Start marks a run as active under a lock, clears the last error, resets the
 * shared event and queues ReadObjects. ReadObjects runs the action, stores any exception and
 * signals the event. Wait blocks on that event, clears the active flag and rethrows the stored
 * exception.
 */
using Ellavan.Common.Powershell;
using System;
using System.Threading;

namespace Ellavan.O365.MailboxPermissions
{
	public class PowershellAsyncTaskRunner
	{
		private IPowershellConnectionPool _powershellPool;

		private Exception _exception;

		private readonly object _lockObject = new object();

		/// <summary>
		/// Cleared only by a Wait that sees the signal, so each Start must be matched by such a
		/// Wait before the next Start, or that Start throws.
		/// </summary>
		private volatile bool _isDataRetrievingInProgress;

		private ConnectionTaskWorker _workerClass;

		public PowershellAsyncTaskRunner(IPowershellConnectionPool pool,
			Action<IPowershellConnection> action)
		{
			_powershellPool = pool;
			_workerClass = new ConnectionTaskWorker(action);
		}

		public void Start()
		{
			ThrowExceptionIfRetrievingIsInProgress();
			ClearException();
			// Reset on every run, before queuing, so a Wait after a new Start does not see the
			// previous run's signal.
			((ManualResetEvent)_workerClass.GetWaitHandle()).Reset();
			_powershellPool.QueueUserWorkItem(ReadObjects);
		}

		public void Wait()
		{
			if (IsDataRetrievingInProgress())
			{
				_workerClass.GetWaitHandle().WaitOne();
				Exception exception = _exception;
				IsDataRetrievingInProgress(false);
				ThrownException(exception);
			}
		}

		public void Wait(int millisecondsTimeout)
		{
			// If the timeout elapses nothing changes: the run stays active, and a later Wait can
			// still collect its result or error.
			if (IsDataRetrievingInProgress() && _workerClass.GetWaitHandle().WaitOne(millisecondsTimeout))
			{
				Exception exception = _exception;
				IsDataRetrievingInProgress(false);
				ThrownException(exception);
			}
		}

		private void ClearException()
		{
			_exception = null;
		}

		private bool IsDataRetrievingInProgress()
		{
			lock (_lockObject)
			{
				return _isDataRetrievingInProgress;
			}
		}

		private void IsDataRetrievingInProgress(bool value)
		{
			lock (_lockObject)
			{
				_isDataRetrievingInProgress = value;
			}
		}

		private static void ThrownException(Exception exception)
		{
			if (exception != null)
			{
				throw exception;
			}
		}

		private void ThrowExceptionIfRetrievingIsInProgress()
		{
			lock (_lockObject)
			{
				if (_isDataRetrievingInProgress)
				{
					throw new Exception("Data reading is already in progress.");
				}
				_isDataRetrievingInProgress = true;
			}
		}

		/// <summary>
		/// The event is set in finally, so Wait wakes even when the action throws; the exception is
		/// passed to the waiting thread through _exception instead of escaping on the pool thread.
		/// </summary>
		private void ReadObjects(IPowershellConnection connection)
		{
			try
			{
				_workerClass.Execute(connection);
			}
			catch (Exception exception)
			{
				_exception = exception;
			}
			finally
			{
				((ManualResetEvent)_workerClass.GetWaitHandle()).Set();
			}
		}

		private sealed class ConnectionTaskWorker
		{
			private Action<IPowershellConnection> _statement;

			private readonly ManualResetEvent _waiterHandler = new ManualResetEvent(false);

			internal ConnectionTaskWorker(Action<IPowershellConnection> action)
			{
				_statement = action;
			}

			public void Execute(IPowershellConnection connection)
			{
				_statement(connection);
			}

			public WaitHandle GetWaitHandle()
			{
				return _waiterHandler;
			}
		}
	}
}
