/*
 * Holds the names and numeric ids that place one table inside a server, database and schema; the
 * constructor sets them once and read-only properties return them.
 */
namespace Ellavan.SQLA.DcLib.Ixdevo
{
public class ContainerDetails
{
	private readonly string serverName;

	private readonly string databaseName;

	private readonly int databaseId;

	private readonly string schemaName;

	private readonly int schemaId;

	private readonly string tableName;

	private readonly int tableId;



	
	/// <summary>
	/// Each argument is stored as given, with no checks, so null names or zero ids come back
	/// unchanged from the matching properties.
	/// </summary>
	public ContainerDetails(string srvName, string dbName, int dbId, string schName, int schId, string tblName, int tId)
	{
		serverName = srvName;
		databaseName = dbName;
		databaseId = dbId;
		schemaName = schName;
		schemaId = schId;
		tableName = tblName;
		tableId = tId;
	}



	public string ServerName => 
	serverName;



	public string DatabaseName => 
	databaseName;



	public int DatabaseId => 
	databaseId;



	public string SchemaName => 
	schemaName;



	public int SchemaId => 
	schemaId;



	public string TableName => 
	tableName;



	public int TableId => 
	tableId;
}
}
