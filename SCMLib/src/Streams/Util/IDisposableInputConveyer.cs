// Written for the build: the interface was lost from the decompiled tree. Its shape comes from its
// callers: DisposableInputConveyer<T> implements it with Read() and Dispose(), and every provider
// hands it out for the caller to read and then dispose.
namespace SCMLib.Streams.Util
{
	/// <summary>
	/// An input conveyer that holds resources; the caller disposes it after reading.
	/// </summary>
	public interface IDisposableInputConveyer<T> : IInputConveyer<T>, System.IDisposable
	{
	}
}
