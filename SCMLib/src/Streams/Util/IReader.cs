// Written for the build: the interface was lost from the decompiled tree. Its callers
// (ConveyerToReader, ReaderMerger, ZipReader, ZipReader2) use it as a plain enumerable of records.
using System.Collections.Generic;

namespace SCMLib.Streams.Util
{
	/// <summary>
	/// A source of records that can be enumerated.
	/// </summary>
	public interface IReader<T> : IEnumerable<T>
	{
	}
}
