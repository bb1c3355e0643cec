/*
 * In-memory snapshot holder over a fixed byte array: it always reports itself fully written, hands
 * out a new MemoryStream over the same array on each raw read, and rejects every write or
 * typed-access call.
 */
using System;
using System.IO;

namespace Ellavan.Common.Sit.Sessions.SnapshotHolder.Stub
{
	public class SnapshotHolderStub : ISnapshotHolder
	{
		private readonly byte[] content;

		public SnapshotHolderStub(byte[] content)
		{
			this.content = content ?? throw new ArgumentNullException(nameof(content));
		}

		public bool IsFullyWritten()
		{
			return true;
		}

		public Stream CreateRawReader()
		{
			return new MemoryStream(content);
		}

		public void MarkAsFullyWritten()
		{
			throw new NotSupportedException();
		}

		public Stream CreateRawWriter()
		{
			throw new NotSupportedException();
		}

		public TReader GetReader<TReader>()
		{
			throw new NotSupportedException();
		}

		public TWriter GetWriter<TWriter>()
		{
			throw new NotSupportedException();
		}
	}
}
