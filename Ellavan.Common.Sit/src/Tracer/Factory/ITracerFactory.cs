using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Tracer.Factory
{
	/// <summary>
	/// Gives tracers per scope (common, container or item), each as a main tracer or one for a
	/// named context within that scope.
	/// </summary>
	public interface ITracerFactory
	{
        // the main tracer of the common scope
        ITracer GetCommonMainTracer();

        // the context tracer of the common scope
		ITracer GetCommonContextTracer(string context);

        // the main tracer of the container scope
        ITracer GetContainerMainTracer(ContainerKey containerKey);

        // the context tracer of the container scope
		ITracer GetContainerContextTracer(ContainerKey containerKey, string context);

        // the main tracer of the item scope
        ITracer GetItemMainTracer(ItemKey itemKey);

        // the context tracer of the item scope
        ITracer GetItemContextTracer(ItemKey itemKey, string context);
    }
}
