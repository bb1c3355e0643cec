/*
 * IBinaryProvider turns one T into bytes; its two extensions read T values back from a Stream,
 * either as a sequence or through a disposable input conveyer.
 */
using System.IO;
using System.Collections.Generic;

namespace SCMLib.Streams.Util
{
	public interface IBinaryProvider<T>
	{
		byte[] ToByteArray(T obj);
	}

	public interface IBinarySerializer<T> : IBinaryProvider<T>
	{
		IEnumerable<T> ReadFromStream(Stream stream);
	}

	public interface IBinarySerializer2<T> : IBinaryProvider<T>
	{
		IDisposableInputConveyer<T> GetInputConveyer(Stream stream);
	}
}
