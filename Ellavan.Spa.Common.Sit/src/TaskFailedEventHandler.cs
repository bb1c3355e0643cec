/*
 * Declares the handler signature for task-failed events, whose arguments carry a TContext.
 */
namespace Ellavan.Spa.Common.Sit
{
	internal delegate void TaskFailedEventHandler<TContext>(object sender, TaskFailedEventArgs<TContext> e);
}
