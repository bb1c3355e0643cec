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
		Unknown,

		// "No result yet" under the names ScheduleAttempt and ForcedAttempt use.
		Undefined = None,
		NotExecutedYet = None
	}
}
