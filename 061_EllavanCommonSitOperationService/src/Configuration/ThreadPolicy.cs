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
		NewBackgroundThread
	}
}
