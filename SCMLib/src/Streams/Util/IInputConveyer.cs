/*
 * Read yields one T per call; IInputProvider hands out a new disposable conveyer on each
 * CreateInput.
 */
namespace SCMLib.Streams.Util
{
	public interface IInputConveyer<T>
	{
		T Read();
	}

	public interface IInputProvider<T>
	{
		IDisposableInputConveyer<T> CreateInput();
	}		
}
