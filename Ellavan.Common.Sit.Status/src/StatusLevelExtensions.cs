namespace Ellavan.Common.Sit.Status
{
	/// <summary>
	/// Lost from the decompiled tree; written from its callers (SitStatusCalculator,
	/// StorageStatusRegistrator), which fold the levels of many operations into one.
	/// </summary>
	public static class StatusLevelExtensions
	{
		/// <summary>
		/// Levels grow with severity, so the sum of two levels is the worse of them.
		/// </summary>
		public static StatusLevel Sum(this StatusLevel level, StatusLevel other)
		{
			return other > level ? other : level;
		}
	}
}
