namespace Ellavan.Common.Sit.OperationService.Configuration
{
	public enum ThreadPolicy
	{
		/// <summary>
		/// Not accepted by SystemThreadStarter, which throws ArgumentException for it.
		/// </summary>
		None,
		NewThread,
		ThreadPool,
		NewBackgroundThread,
		/// <summary>
		/// Runs the operation on the thread that starts it (the timer's).
		/// </summary>
		CurrentThread,

		// Other names the callers (060, 154) use for the same policies.
		Single = NewThread,
		CreateNew = NewThread,
		CreateNewIfFirst = NewThread,
		Multi = ThreadPool,
		TaskThread = ThreadPool,
		SingleBackground = NewBackgroundThread,
		SchedulerThread = NewBackgroundThread,
		Low = NewBackgroundThread,
		UseCurrent = CurrentThread
	}
}
