namespace Ellavan.Spa.Common.Sit
{
	/// <summary>
	/// Contravariant in TContext, so a handler for a base context type also fits a derived context.
	/// </summary>
	internal delegate void TaskCancelledEventHandler<in TContext>(object sender, TaskCancelledEventArgs<TContext> e);
}
