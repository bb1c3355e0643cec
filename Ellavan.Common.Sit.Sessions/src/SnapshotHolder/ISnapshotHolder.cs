/*
 * Snapshot storage contract: completion marking, typed reader and writer access, and raw stream
 * access.
 */
using System.IO;

namespace Ellavan.Common.Sit.Sessions.SnapshotHolder
{
	public interface ISnapshotHolder
	{
		bool IsFullyWritten();
		void MarkAsFullyWritten();
		TReader GetReader<TReader>();
		TWriter GetWriter<TWriter>();
		Stream CreateRawReader();
		Stream CreateRawWriter();
	}
}
