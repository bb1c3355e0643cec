/*
 * Reads items of type T from one entry, chosen by index, of a zip file the caller has already
 * opened. Each CreateInput call opens a new conveyer over that entry.
 */
using System;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Readers
{
	public class ZipEntryReader3<T> : IInputProvider<T>, IDisposable
	{
		ZipArchiveFile zf;
		private bool disposed;
		int entryIndex;
		IBinarySerializer2<T> serializer;

		public ZipEntryReader3(ZipArchiveFile zf, int entryIndex, IBinarySerializer2<T> serializer)
		{
			this.zf = zf;
			this.entryIndex = entryIndex;
			this.serializer = serializer;
			disposed = false;
		}

		public IDisposableInputConveyer<T> CreateInput()
		{
			return serializer.GetInputConveyer(zf.GetInputStream(entryIndex));
		}

		public void Dispose() {
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The reader owns the zip file passed to it: the first Dispose closes it and later calls
		/// do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing && !disposed && zf != null )
			{
				zf.Dispose();
				disposed = true;
			}
		}
	}
}
