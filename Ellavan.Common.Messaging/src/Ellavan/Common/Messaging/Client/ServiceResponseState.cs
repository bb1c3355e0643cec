/*
 * Named outcomes a service response can report, with explicit numeric values.
 */
namespace Ellavan.Common.Messaging.Client
{
	public enum ServiceResponseState
	{
		Success = 0,
		Busy = 2,
		Canceled = 3
	}
}
