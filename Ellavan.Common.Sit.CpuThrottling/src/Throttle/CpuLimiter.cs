using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.Common.Sit.Tracer;
using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;

namespace Ellavan.Common.Sit.CpuThrottling.Throttle
{
	/// <summary>
	/// The limiter CpuThrottlingService creates on Start, hands each new setting and disposes on
	/// Stop; lost from the decompiled tree and written from that caller and from JobObjects and
	/// ProcessThrottler beside it. On the first limit this process enters a job object of its own,
	/// which the processes it starts inherit. Auto caps the job's CPU rate where Windows can
	/// (8 and later); otherwise, and in Low mode, a ProcessThrottler suspends the job's other
	/// processes while they use more than the rate. None lifts every limit.
	/// </summary>
	internal sealed class CpuLimiter : IDisposable
	{
		private const int SampleIntervalMs = 1000;
		private const int HistorySize = 5;

		private readonly object sync = new object();
		private readonly string jobName = "Ellavan.Common.Sit.CpuThrottling." + Process.GetCurrentProcess().Id;
		private IntPtr job;
		private bool rateCapped;
		private ProcessThrottler throttler;
		private CancellationTokenSource throttlerStop;

		public void ApplyThrottle(int ratePercent, CpuThrottlingMode mode, ITracer tracer)
		{
			lock (sync)
			{
				if (mode == CpuThrottlingMode.None)
				{
					Release();
					tracer.Info("CPU throttling is off.");
					return;
				}

				if (job == IntPtr.Zero)
				{
					job = JobObjects.CreateJob(jobName);
					using (var current = Process.GetCurrentProcess())
					{
						JobObjects.AssignProcessToJob(job, current.Handle);
					}
				}

				if (mode == CpuThrottlingMode.Auto && Environment.OSVersion.Version >= JobObjects.Windows8Version)
				{
					StopThrottler();
					JobObjects.SetCpuRateLimit(job, ratePercent);
					rateCapped = true;
					tracer.Info(String.Format("CPU rate of job {0} is capped at {1}%.", jobName, ratePercent));
					return;
				}

				if (rateCapped)
				{
					JobObjects.SetCpuRateLimit(job, 100);
					rateCapped = false;
				}

				if (throttler == null)
				{
					throttler = new ProcessThrottler(ratePercent, SampleIntervalMs, HistorySize);
					throttlerStop = new CancellationTokenSource();
					var token = throttlerStop.Token;
					var limited = throttler;
					new Thread(() =>
					{
						try
						{
							limited.ThrottleByName(jobName, false, token);
						}
						catch (Exception ex)
						{
							tracer.Error(String.Format("CPU throttling of job {0} failed: {1}", jobName, ex));
						}
					}) { IsBackground = true }.Start();
				}
				else
				{
					throttler.SetThrottlingRate(ratePercent);
				}

				tracer.Info(String.Format("Processes of job {0} are throttled at {1}%.", jobName, ratePercent));
			}
		}

		public void Dispose()
		{
			lock (sync)
			{
				Release();
			}
		}

		private void Release()
		{
			StopThrottler();

			if (job != IntPtr.Zero)
			{
				if (rateCapped)
				{
					JobObjects.SetCpuRateLimit(job, 100);
					rateCapped = false;
				}

				NativeMethods.CloseHandle(job);
				job = IntPtr.Zero;
			}
		}

		private void StopThrottler()
		{
			if (throttler == null)
			{
				return;
			}

			// ThrottleByName resumes every process it suspended when its token is cancelled. The
			// source is not disposed: the throttling thread may still read its wait handle.
			throttlerStop.Cancel();
			throttlerStop = null;
			throttler = null;
		}
	}
}
