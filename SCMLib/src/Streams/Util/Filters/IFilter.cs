/*
 * Contract for wrapping an input provider or an output conveyer in one filter stage.
 */
namespace SCMLib.Streams.Util.Filters
{
    public interface IFilter<T>
    {
        IInputProvider<T> CreateInputProvider(IInputProvider<T> input);

        IOutputConveyer<T> CreateOutputConveyer(IOutputConveyer<T> output);
    }
}
