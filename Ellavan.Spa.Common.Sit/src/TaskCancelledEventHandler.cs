/*
 * Declares the handler signature for task-cancelled events, whose arguments carry a TContext.
 */
namespace Ellavan.Spa.Common.Sit
{
	internal delegate void TaskCancelledEventHandler<TContext>(object sender, TaskCancelledEventArgs<TContext> e);
}
