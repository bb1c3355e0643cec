/*
 * Immutable triple of database, schema and table names.
 */
namespace Ellavan.SQLA.DcLib.Ixdevo
{
	public class DocumentNameInfo
	{
		public DocumentNameInfo(string dbName, string schName, string tblName)
		{
			DatabaseName = dbName;
			SchemaName = schName;
			TableName = tblName;
		}

		/// <summary>
		/// Copies the three names from ContainerDetails; a null source gives a null result, so
		/// assigning from missing details does not throw.
		/// </summary>
		public static implicit operator DocumentNameInfo(ContainerDetails cd)
		{
			return (cd != null) ? new DocumentNameInfo(cd.DatabaseName, cd.SchemaName, cd.TableName) : null;
		}

		public string DatabaseName { get; }
		public string SchemaName { get; }
		public string TableName { get; }
	}
}
