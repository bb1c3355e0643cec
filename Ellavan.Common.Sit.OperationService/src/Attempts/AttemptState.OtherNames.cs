/*
 * Lists the four states an attempt can be in, starting with None.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts
{
	public enum AttemptState
	{
		None,
		Scheduled,
		InProgress,
		Finished
	}
}
