/*
 * Contracts for types that expose an IACNode and for building objects from one.
 */
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
	public interface IACNodeCompatible
	{
		IACNode GetNode();
	}

	public interface ICreationPolicy<T>
	{
		T Create(IACNode node);
	}
}
