/*
 * Reads items of type T from one entry of a zip file, chosen by its position in the archive.
 * CreateInput returns a wrapper that opens nothing until its first Read. On that Read it walks the
 * archive's entries in order up to the given index and hands the stream, now positioned there, to
 * the serializer's conveyer, which serves that Read and all later ones.
 */
using System;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Readers
{
	public class ZipEntryReader2<T> : IInputProvider<T>
	{
		string fileName;
		int entryIndex;
		IBinarySerializer2<T> serializer;

		public ZipEntryReader2(string fileName, int entryIndex, IBinarySerializer2<T> serializer)
		{
			this.fileName = fileName;
			this.entryIndex = entryIndex;
			this.serializer = serializer;
		}

		public IDisposableInputConveyer<T> CreateInput()
		{
			return  new ConveyerWrapper(fileName, entryIndex, serializer);
		}

		sealed class ConveyerWrapper : DisposableInputConveyer<T>
		{
			string fileName;
			int entryIndex;
			bool inited = false;
			ZipArchiveFile zf;
			IBinarySerializer2<T> serializer;
			IDisposableInputConveyer<T> inputConveyer;

			public ConveyerWrapper(string fileName, int entryIndex, IBinarySerializer2<T> serializer)
			{
				this.fileName = fileName;
				this.entryIndex = entryIndex;
				this.serializer = serializer;
			}

			public void InitInternalInput()
			{
				if (inited)
					return;
				zf = new ZipArchiveFile(fileName);
				ZipArchiveStream zipArchiveStream = new ZipArchiveStream(fileName, CompressionMode.Decompress, true);
				ZipArchiveEntry zipArchiveEntry = null;
				// Calls GetNextEntry entryIndex + 1 times, so index 2 stops on the third entry. An
				// archive with fewer entries throws.
				for (int i = 0; i <= entryIndex; ++i)
				{
					zipArchiveEntry = zipArchiveStream.GetNextEntry();
					if (zipArchiveEntry == null)
						throw new ArgumentException();
				}
				if (zipArchiveEntry.IsDirectory)
					throw new ArgumentException();
				inputConveyer = serializer.GetInputConveyer(zipArchiveStream);
				inited = true;
			}

			public override T Read()
			{
				InitInternalInput();
				return inputConveyer.Read();
			}		

			/// <summary>
			/// Disposes the conveyer and the zip file, each only if it is not null; both stay null
			/// when Read was never called.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (inputConveyer != null)
						inputConveyer.Dispose();

					if (zf != null)
						zf.Dispose();
				}
			}
		}
	}
}
