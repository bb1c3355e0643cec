namespace Ellavan.Auditing.Services
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using System.Timers;
	using Timer = System.Timers.Timer;

	/// <summary> Base class for services that should do something on timer event. </summary>
	public abstract class TimerService : IDisposable
	{
		/// <summary> Timer action. Should be overridden by successor. </summary>
		protected abstract void TimerAction();

		private readonly Timer timer = new Timer();
		private readonly ManualResetEvent stopWaitEvent = new ManualResetEvent(false);

		/// <summary>
		/// The default interval is 300000 ms, which is five minutes.
		/// </summary>
		public TimerService(double timerInterval = 300000)
		{
			timer.Enabled = false;
			timer.Interval = timerInterval;//ms
			timer.Elapsed += this.OnActionTimerEvent;
		}

		/// <summary> Starts timer. </summary>
		public void Start()
		{
			Trace.TraceInformation("Starting {0}...", this.GetType().Name);
			this.stopWaitEvent.Reset();
			this.timer.Enabled = true;
		}

		/// <summary> Signals threads waiting in <see cref="Wait"/> that the service is stopped. </summary>
		public void Stop()
		{
			this.stopWaitEvent.Set();
		}

		/// <summary>
		/// Blocks until Stop or Dispose sets the event; Start resets it again.
		/// </summary>
		public void Wait()
		{
			this.stopWaitEvent.WaitOne();
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Stop runs first so threads blocked in Wait are released before the timer goes away.
			this.Stop();
			this.timer.Enabled = false;
			this.timer.Elapsed -= this.OnActionTimerEvent;
			this.timer.Dispose();
		}

		#endregion

		private void OnActionTimerEvent(object sender, ElapsedEventArgs e)
		{
			// The timer is disabled while the action runs, so a slow action never overlaps the
			// next tick.
			this.timer.Enabled = false;
			try
			{
				this.TimerAction();
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to execute action. Details: {0}", ex);
			}
			finally
			{
				// The timer is re-enabled even after a failure, so one exception does not end the
				// schedule.
				this.timer.Enabled = true;
			}
		}
	}
}
