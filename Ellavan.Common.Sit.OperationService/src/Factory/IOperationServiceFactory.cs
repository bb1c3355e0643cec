using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.OperationService.Factory
{
	/// <summary>
	/// Creates the child operation service for a key (MasterOperationService adds one per
	/// configured key; 060's OperationServiceFactory implements it).
	/// </summary>
	public interface IOperationServiceFactory
	{
		IOperationService Create(OperationKey key);
	}
}
