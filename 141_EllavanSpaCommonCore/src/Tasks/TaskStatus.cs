namespace Ellavan.Spa.Common.Core.Tasks
{
	/// <summary>
	/// Only two states are tracked: Running and Completed.
	/// </summary>
	public enum TaskStatus
	{
		Running,
		Completed
	}
}
