namespace Ellavan.Common.ComponentStatus
{
	/// <summary>
	/// Defines updating of all <see cref="ContainerComponentStatus"/> by new written instances
	/// </summary>
	public interface IComponentStatusUpdater
	{
		/// <summary>
		/// Performs updating of all cached ContainerComponentStatus by new resent instarnces
		/// </summary>
		/// <remarks>
		/// expect implementation to collect status and compare them to reduce dublicated operation 
		/// </remarks>
		void UpdateStatus();
	}
}
