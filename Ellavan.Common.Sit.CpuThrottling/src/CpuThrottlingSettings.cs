namespace Ellavan.Common.Sit.CpuThrottling
{
	/// <summary>
	/// How the CPU use of the collector is limited. Lost from the decompiled tree; written from its
	/// callers (057 reads it as an integer attribute of the CpuThrottlingSettings node).
	/// </summary>
	public enum CpuThrottlingMode
	{
		/// <summary>No limit.</summary>
		None = 0,
		/// <summary>The job's CPU rate cap where Windows has one (8 and later), else sampling.</summary>
		Auto = 1,
		/// <summary>Sampling only: the job's processes are suspended while they use too much.</summary>
		Low = 2
	}

	/// <summary>
	/// Settings of CpuThrottlingService (node CpuThrottlingSettings of the SQLASit common settings,
	/// 057 NodeNames). Lost from the decompiled tree; written from its callers.
	/// </summary>
	public sealed class CpuThrottlingSettings
	{
		public CpuThrottlingSettings(CpuThrottlingMode mode, int throttlingRatePercent)
		{
			Mode = mode;
			ThrottlingRatePercent = throttlingRatePercent;
		}

		public CpuThrottlingMode Mode { get; }

		/// <summary>
		/// Share of the machine's CPU, in percent, that the throttled processes may use.
		/// </summary>
		public int ThrottlingRatePercent { get; }

		public override bool Equals(object obj)
		{
			return obj is CpuThrottlingSettings other
				&& Mode == other.Mode
				&& ThrottlingRatePercent == other.ThrottlingRatePercent;
		}

		public override int GetHashCode()
		{
			return ((int)Mode * 397) ^ ThrottlingRatePercent;
		}
	}
}
