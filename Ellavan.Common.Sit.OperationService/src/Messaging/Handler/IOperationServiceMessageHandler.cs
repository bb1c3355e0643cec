/*
 * Extends the message handler with a registry of operation services that supports registration,
 * removal and lookup by OperationKey.
 */
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.OperationService.Messaging.Handler
{
	public interface IOperationServiceMessageHandler : IMessageHandler
	{
		bool CheckIfServiceRegistered(OperationKey operationKey);

		void RegisterOperationService(IOperationService service);
		void UnregisterOperationService(IOperationService service);
	}
}
