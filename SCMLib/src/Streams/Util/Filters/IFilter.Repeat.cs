/*
 * Builds a new input provider or output conveyer of T on top of a given one.
 */
namespace SCMLib.Streams.Util.Filters
{
	public interface IFilter<T>
	{
		IInputProvider<T> CreateInputProvider(IInputProvider<T> input);
		IOutputConveyer<T> CreateOutputConveyer(IOutputConveyer<T> output);
	}
}
