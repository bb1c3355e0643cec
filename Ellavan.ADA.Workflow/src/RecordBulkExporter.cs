/*
 * Writes archive nodes in one bulk call: each node becomes a child of a fresh bulk container from
 * the writer, then the container is put as a whole and disposed.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;

internal sealed class RecordBulkExporter
{
	private IEnumerable<IACNode> nodes;

	internal RecordBulkExporter(IEnumerable<IACNode> nodes)
	{
		this.nodes = nodes;
	}

	internal void Export()
	{
		IAuditArchiveGenericWriter auditArchiveGenericWriter = AuditArchiveWriterFactory.GetInstance();
		using (IACNode bulkContainer = auditArchiveGenericWriter.MakeRecordsBulkContainer())
		{
			foreach (IACNode item in nodes)
			{
				bulkContainer.AddChild(item);
			}
			auditArchiveGenericWriter.PutRecordsBulk(bulkContainer);
		}
	}
}
