using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Base for readers that load a list of ints into the "#num" temporary table and then read the
    /// filtered page inside the same transaction. Subclasses get that transaction through OnRead.
    /// </summary>
    abstract class DataDiscoverySqlPageFilterReader
    {
        readonly string TempTableName = "#num";
        
        readonly string NumColumn = "num";
        
        readonly string PageFilterReaderInputTableType = "SearchUtilities_GenerateNumbers_InputTableType";
        
        readonly DataDiscoverySqlTempTableReader _determinedDataReader;
        
        SqlConnection _connection;
        
        DataDiscoveryConfiguration _configuration;
        
        ICancellationSource _cancellationSource;
        
        
        protected DataDiscoverySqlPageFilterReader(DataDiscoveryConfiguration configuration,
            ICancellationSource cancellationSource, SqlConnection connection, ILogWriter logWriter)
        {
            Configuration = configuration;
            CancellationSource = cancellationSource;
            Connection = connection;
            
            // OnRead is passed as the callback, so the temp-table reader calls back into the
            // subclass while the transaction that filled the table is still open. That reader runs
            // the texts it is given: the create, the drop (when the read ends) and the insert whose
            // {0} takes each batch's values.
            _determinedDataReader = new DataDiscoverySqlTempTableReader(configuration, cancellationSource, connection,
                $"CREATE TABLE {TempTableName} ({NumColumn} int)", $"DROP TABLE {TempTableName}",
                $"INSERT INTO {TempTableName} ({NumColumn}) VALUES {{0}}", "InsertFilteredNumIntoTempTable", OnRead, logWriter);
        }
        protected SqlConnection Connection { get { return _connection; } set { _connection = value; } }
        protected DataDiscoveryConfiguration Configuration { get { return _configuration; } set { _configuration = value; } }
        protected ICancellationSource CancellationSource { get { return _cancellationSource; } set { _cancellationSource = value; } }
        protected abstract void OnRead(SqlTransaction sqlTransaction);
        /// <summary>
        /// Does nothing for an empty sequence. Otherwise it commits or rolls back before returning.
        /// </summary>
        protected void Read(IEnumerable<int> item) { _determinedDataReader.Read<int>(item); }
        /// <summary>
        /// Returns false without advancing the reader once cancellation is requested. Loops that
        /// use it therefore stop at the next row boundary.
        /// </summary>
        protected bool Read(IDataReader item) { return _determinedDataReader.Read(item); }
    }
}
