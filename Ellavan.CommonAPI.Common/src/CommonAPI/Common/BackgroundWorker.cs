/*
 * Runs an action repeatedly on a background thread, pausing SignalPeriod between runs and skipping
 * a run whenever the worker controller says not to continue. WaitingStart blocks until the thread
 * has begun. Dispose ends the loop by setting a stop flag and waking the wait, and Stop aborts the
 * thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.CommonAPI.Common
{
	public class BackgroundWorker : IDisposable
	{
		/// <summary>
		/// Volatile so the worker thread sees a stop request made from another thread.
		/// </summary>
		private volatile bool _isStopped;
		private Action _action;
		private IWorkerController _senderController;
		private readonly Thread _thread;
		private readonly ManualResetEvent _resetEvent;
		private readonly ManualResetEvent _firstRun;
		private bool _isFirstRun;
		private TimeSpan _signalPeriod;
		private readonly TimeSpan _maxWaitTime = TimeSpan.FromMinutes(1);

		public BackgroundWorker(Action action, TimeSpan signalPeriod, IWorkerController workerController)
		{
			this.SignalPeriod = signalPeriod;
			this.SenderController = workerController;
			this.Action = action;
			this._resetEvent = new ManualResetEvent(false);
			this._firstRun = new ManualResetEvent(false);
			this._thread = new Thread(Work)
			{
				Name = this.Action.Method.Name,
				IsBackground = true
			};
		}

		private Action Action
		{
			get { return this._action; }
			set { this._action = value; }
		}

		private IWorkerController SenderController
		{
			get { return this._senderController; }
			set { this._senderController = value; }
		}

		public TimeSpan SignalPeriod
		{
			get { return this._signalPeriod; }
			set { this._signalPeriod = value; }
		}

		public void Start()
		{
			this._thread.Start();
		}

		public void WaitingStart()
		{
			this._isFirstRun = true;
			_thread.Start();
			// Waits up to one minute for the worker thread to signal that it has entered Work. The
			// thread keeps running even if this throws.
			if (!_firstRun.WaitOne(_maxWaitTime))
			{
				throw new TimeoutException();
			}
		}

		public void Dispose()
		{
			this._isStopped = true;
			bool ok = this._resetEvent.Set();
		}

		public void Wait(TimeSpan timeout)
		{
			if (this._thread.IsAlive)
			{
				this._thread.Join(timeout);
			}
		}

		public bool IsAlive()
		{
			return this._thread.IsAlive;
		}

		public void Stop()
		{
			if (this._thread.IsAlive)
			{
				this._thread.Abort();
			}
		}

		private void DoAction()
		{
			if (this.SenderController.Continue())
			{
				this.Action();
			}
		}

		private void Work()
		{
			try
			{
				SendSignal();
				while (!this._isStopped)
				{
					DoAction();
					// The event is never reset, so once Dispose sets it this wait returns at once
					// and the loop exits.
					this._resetEvent.WaitOne(this.SignalPeriod);
				}
			}
			catch (Exception ex)
			{
				// An exception from the action ends the loop and the thread. It is only traced,
				// not rethrown.
				Trace.TraceError("Error in background worker\n{0}", ex); 
			}
		}

		private void SendSignal()
		{
			if (this._isFirstRun)
			{
				var i = this._firstRun.Set();
			}
		}
	}
}
