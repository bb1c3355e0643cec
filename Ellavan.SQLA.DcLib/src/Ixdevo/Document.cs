/*
 * Catalog document whose base holds the source id and url, plus a table page id, unique id and
 * name info, all set once at construction.
 */
using Ellavan.Common.DcLib.Ixdevo;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
	public class Document : NamedDocument
	{
		public Document(int srcId, string url, int tablePageId, DocumentIdInfo uid, DocumentNameInfo names) : base(srcId, url)
		{
			UniqueId = uid;
			Names = names;
			TablePageId = tablePageId;
		}

		public DocumentIdInfo UniqueId { get; }
		public DocumentNameInfo Names { get; }
		public int TablePageId { get; }
	}
}
