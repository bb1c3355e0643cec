/*
 * Declares a single operation that records one component status.
 */
namespace Ellavan.Common.ComponentStatus
{
	public interface IComponentStatusWriter
	{
		void SetStatus(ComponentStatus status);
	}
}
