/*
 * Declares a single-method receiver for Message instances.
 */
namespace Ellavan.Common.Sit.OperationService.Messaging.Handler
{
	public interface IMessageHandler
	{
		void HandleMessage(Message message);
	}
}
