/*
 * Sink that takes T values through Write, plus a Flush step.
 */
namespace SCMLib.Streams.Util
{
	public interface IOutputConveyer<T>
	{
		void Write(T t);
		void Flush();
	}
}
