// The rest of AuditArchiveWriterProxy, lost from the decompiled tree: the single-record write,
// retried like the bulk write.
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
	public partial class AuditArchiveWriterProxy
	{
		public string PutOneRecord(IACNode node)
		{
			return Execute(() => ((IAuditArchiveWriter)subject).PutOneRecord(node));
		}
	}
}
