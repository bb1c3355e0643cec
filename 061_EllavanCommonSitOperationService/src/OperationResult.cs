namespace Ellavan.Common.Sit.OperationService
{
	/// <summary>
	/// Final outcome of one run.
	/// </summary>
	public enum OperationResult
	{
		/// <summary>
		/// Default value, meaning there is no result yet.
		/// </summary>
		None,
		Succeeded,
		Cancelled,
		Aborted,
		Rescheduled,
		Failed,
		Unknown
	}
}
