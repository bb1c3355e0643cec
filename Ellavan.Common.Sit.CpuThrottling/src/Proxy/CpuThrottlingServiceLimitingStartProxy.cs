using System;

namespace Ellavan.Common.Sit.CpuThrottling.Proxy
{
	/// <summary>
	/// Lost from the decompiled tree; written from its caller (060 CreateCpuThrottlingService),
	/// which wraps the CpuThrottlingService in it with 15 minutes, while RefreshCpuThrottlerSettings
	/// calls Put and Start on every run. Start reaches the target at most once per period, so a
	/// start that fails is tried again only after the period; Put, Stop and Dispose always pass.
	/// </summary>
	public class CpuThrottlingServiceLimitingStartProxy : ICpuThrottlingService
	{
		private readonly ICpuThrottlingService target;
		private readonly TimeSpan startPeriod;
		private readonly object sync = new object();
		private DateTime? lastStartUtc;

		public CpuThrottlingServiceLimitingStartProxy(ICpuThrottlingService target, TimeSpan startPeriod)
		{
			this.target = target ?? throw new ArgumentNullException(nameof(target));
			this.startPeriod = startPeriod;
		}

		public void Put(CpuThrottlingSettings instance)
		{
			target.Put(instance);
		}

		public void Start()
		{
			lock (sync)
			{
				var now = DateTime.UtcNow;
				if (lastStartUtc.HasValue && now - lastStartUtc.Value < startPeriod)
				{
					return;
				}

				lastStartUtc = now;
			}

			target.Start();
		}

		public void Stop()
		{
			lock (sync)
			{
				lastStartUtc = null;
			}

			target.Stop();
		}

		public void Dispose()
		{
			target.Dispose();
		}
	}
}
