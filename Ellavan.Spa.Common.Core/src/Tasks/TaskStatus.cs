namespace Ellavan.Spa.Common.Core.Tasks
{
	/// <summary>
	/// The health data tracks Running and Completed. The online host (170) names Completed
	/// WaitingForNextInterval (it returns there after each run) and reports Starting as the
	/// collector's Initiating state. The on-premises instance (171) marks its daily collection
	/// Scheduled while it runs.
	/// </summary>
	public enum TaskStatus
	{
		Running,
		Completed,
		Starting,
		Scheduled,
		WaitingForNextInterval = Completed
	}
}
