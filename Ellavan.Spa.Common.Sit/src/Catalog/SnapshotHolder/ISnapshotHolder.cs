/*
 * Gives access to a snapshot through raw streams or through readers and writers of a requested
 * type, and keeps a fully-written flag.
 */
using System.IO;

namespace Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder
{
	internal interface ISnapshotHolder
	{
		bool IsFullyWritten();

		void MarkAsFullyWritten();

		Stream CreateRawReader();

		Stream CreateRawWriter();

		TReader GetReader<TReader>();

		TWriter GetWriter<TWriter>();
	}
}
