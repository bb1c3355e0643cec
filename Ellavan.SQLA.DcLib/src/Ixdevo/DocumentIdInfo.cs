/*
 * Immutable database, schema and table id triple; ContainerDetails converts to it implicitly, and
 * null details yield null rather than throwing.
 */
namespace Ellavan.SQLA.DcLib.Ixdevo
{
	public class DocumentIdInfo
	{
		public DocumentIdInfo(int dbId, int schId, int tId)
		{
			DatabaseId = dbId;
			SchemaId = schId;
			TableId = tId;
		}

		public static implicit operator DocumentIdInfo(ContainerDetails cd)
		{
			return (cd != null) ? new DocumentIdInfo(cd.DatabaseId, cd.SchemaId, cd.TableId) : null;
		}

		public int DatabaseId { get; }
		public int SchemaId { get; }
		public int TableId { get; }
	}
}
