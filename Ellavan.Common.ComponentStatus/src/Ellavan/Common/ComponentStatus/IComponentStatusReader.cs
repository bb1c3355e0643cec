namespace Ellavan.Common.ComponentStatus
{
	/// <summary>
	/// Defines operation to read status written to the specific monitoring subsystem
	/// </summary>
	public interface IComponentStatusReader
	{
		/// <summary>
		/// Returns <see cref="ContainerComponentStatus"/> by specified <see cref="ComponentStatus.ComponentId"/>
		/// </summary>
		ContainerComponentStatus GetStatus(string componentId);
	}
}
