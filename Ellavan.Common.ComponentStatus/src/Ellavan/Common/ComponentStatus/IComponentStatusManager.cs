namespace Ellavan.Common.ComponentStatus
{
	/// <summary>
	/// Defines <see cref="ContainerComponentStatus"/> and <see cref="ItemStatus"/> management for particular application and host
	/// </summary>
	public interface IComponentStatusManager
	{
		/// <summary>
		/// Appends status to the list of <see cref="ContainerComponentStatus"/> and performs it retention
		/// </summary>
		/// <remarks>
		/// Ensure that the implementation support multi-processes writing 
		/// </remarks>
		void PerformStatusRetention();
	}
}
