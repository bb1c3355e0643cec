/*
 * Defines the abstract message base, whose subtypes must provide their own text form.
 */
namespace Ellavan.Common.Sit.OperationService.Messaging
{
	public abstract class Message
	{
		public abstract override string ToString();
	}
}
