/*
 * Uploads scan results to a SQL Server database through stored procedures, and reads host records
 * back. MergeAccess sends a sequence of AicResourceAccess items as one table-valued parameter.
 * ResourceAccessDataReader walks that sequence one item at a time, turning each item into a record
 * with a fixed nine-column shape, so rows are pulled only as the server reads them. EnumerateHosts
 * and DeleteHost run their procedures on the dbCommand inherited from the base class. Each public
 * method opens the connection, then resets CommandText, CommandType and Parameters before use,
 * because that one command object is shared by every call.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace Ellavan.Common.SitLib.Upload.DataBase.Aic
{
    /// <summary>
    /// Adds procedure calls to the connection and command handling of CommonDatabaseOperator, which
    /// calls such as OpenConnection reach.
    /// </summary>
    public class AicOperator : CommonDatabaseOperator
    {
        /// <summary>
        /// Each field holds the name of the database procedure or table type it is named after.
        /// </summary>
        protected readonly string sp_saEllavanMergeResourceAccess = "saEllavanMergeResourceAccess";
        protected readonly string type_saEllavanResourceAccess = "saEllavanResourceAccess";
        protected readonly string sp_saEllavanGetHosts = "saEllavanGetHosts";
        protected readonly string sp_saEllavanDeleteHost = "saEllavanDeleteHost";

        public AicOperator(string sProvider, string sConnectionString, int connectionTimeout, int operationTimeout) : base(sProvider, sConnectionString, connectionTimeout, operationTimeout)
        {
        }

        protected AicOperator(string sProvider, string sConnectionString) : base(sProvider, sConnectionString)
        {
        }

        /// <summary>
        /// Because this is an iterator, the delegate is not called until enumeration starts. The
        /// reader is disposed when the rows run out or when the caller stops early and disposes the
        /// enumerator. Each row gets a new array, so arrays already yielded stay valid after later
        /// reads.
        /// </summary>
        protected IEnumerable<object[]> ReadData2(System.Func<DbDataReader> dataReaderFun)
        {
            using (DbDataReader dataReader = dataReaderFun())
            {
                while (dataReader.Read())
                {
                    object[] objects = new object[dataReader.FieldCount];

                    dataReader.GetValues(objects);

                    yield return objects;
                }
            }
        }

        /// <summary>
        /// Sends one scan's scan type, host name and time together with all of its resource-access
        /// rows in a single procedure call.
        /// </summary>
        public void MergeAccess(string scanType, string hostName, System.DateTime scanTime, IEnumerable<AicResourceAccess> ra)
        {
            OpenConnection();

            // Structured (table-valued) parameters exist only in SqlClient, so any other provider
            // is rejected before the command is touched.
            if (!(this.dbFactory is SqlClientFactory))
            {
                throw new System.ArgumentOutOfRangeException("", this.dbFactory.GetType(), null);
            }

            dbCommand.CommandText = sp_saEllavanMergeResourceAccess;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();

            var par = new SqlParameter();
            par.ParameterName = "@pScanType";
            par.DbType = DbType.String;
            par.Direction = ParameterDirection.Input;
            par.Value = scanType;

            dbCommand.Parameters.Add(par);

            par = new SqlParameter();
            par.ParameterName = "@pHostName";
            par.DbType = DbType.String;
            par.Direction = ParameterDirection.Input;
            par.Value = hostName;

            dbCommand.Parameters.Add(par);

            par = new SqlParameter();
            par.ParameterName = "@pScanTime";
            par.DbType = DbType.DateTime;
            par.Direction = ParameterDirection.Input;
            par.Value = scanTime;

            dbCommand.Parameters.Add(par);

            par = new SqlParameter();
            par.ParameterName = "@pResource";
            // TypeName names the server-side table type, and the reader's columns must match that
            // type in order and type.
            par.SqlDbType = SqlDbType.Structured;
            par.TypeName = type_saEllavanResourceAccess;
            par.Direction = ParameterDirection.Input;
            
            // The using block disposes the reader after execution, even when execution throws.
            // Disposing goes through Close, which also disposes the enumerator of ra.
            using (DbDataReader records = CreateResourceRecords(ra))
            {
                par.Value = records;
                dbCommand.Parameters.Add(par);

                // Items of ra are pulled while this call runs, so any exception raised while
                // enumerating ra surfaces here.
                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lazy: OpenConnection and the procedure call run only when enumeration begins. The reader
        /// stays open on the shared command until enumeration ends, so finish or dispose the
        /// enumeration before calling another method on this operator.
        /// </summary>
        public IEnumerable<ScanInfo> EnumerateHosts()
        {
            OpenConnection();

            dbCommand.CommandText = sp_saEllavanGetHosts;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();

            // Passing ExecuteReader as a method group defers running the query until ReadData2
            // starts reading.
            foreach (var row in this.ReadData2(dbCommand.ExecuteReader))
            {
                // Column 0 and column 2 become the first two constructor arguments, and column 1
                // becomes the time. The time is labelled UTC without any conversion, so the stored
                // value is taken as UTC. A NULL in any of these columns fails its cast.
                yield return new ScanInfo((string)row[0], (string)row[2], System.DateTime.SpecifyKind((System.DateTime)row[1], System.DateTimeKind.Utc));
            }
        }

        /// <summary>
        /// Calls the delete procedure for one scan type and host name pair; no rows are read back.
        /// </summary>
        public void DeleteHost(string scanType, string hostName)
        {
            OpenConnection();

            dbCommand.CommandText = sp_saEllavanDeleteHost;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();

            var par = dbFactory.CreateParameter();
            par.ParameterName = "@pScanType";
            par.DbType = DbType.String;
            par.Direction = ParameterDirection.Input;
            par.Value = scanType;

            dbCommand.Parameters.Add(par);

            par = new SqlParameter();
            par.ParameterName = "@pHostName";
            par.DbType = DbType.String;
            par.Direction = ParameterDirection.Input;
            par.Value = hostName;

            dbCommand.Parameters.Add(par);

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// The returned reader owns the enumerator and disposes it when it is closed.
        /// </summary>
        private DbDataReader CreateResourceRecords(IEnumerable<AicResourceAccess> ra)
        {
            return new ResourceAccessDataReader(ra.GetEnumerator());
        }

        /// <summary>
        /// Presents a sequence of AicResourceAccess items as a DbDataReader by setting the base
        /// class's Record on each successful Read.
        /// </summary>
        private sealed class ResourceAccessDataReader : SqlRecordReaderBase
        {
            /// <summary>
            /// Column names, SQL types and maximum lengths, built once for all instances. The order
            /// must match both the server table type and the value order in CreateResourceRecord.
            /// </summary>
            private static readonly SqlMetaData[] schema;
            private static readonly System.Type[] cSharpSchema;
            private readonly IEnumerator<AicResourceAccess> enumerator;
            private bool isClosedField;
            /// <summary>
            /// Starts true and turns false once Read finds no further item.
            /// </summary>
            private bool hasRowsField = true;

            public ResourceAccessDataReader(IEnumerator<AicResourceAccess> enumerator)
            {
                this.enumerator = enumerator;
            }

            static ResourceAccessDataReader()
            {
                schema = new SqlMetaData[]{
                    new SqlMetaData("[Type]", System.Data.SqlDbType.VarChar, 256),
                    new SqlMetaData("[Path]", System.Data.SqlDbType.NVarChar, 446),
                    new SqlMetaData("[Uri]", System.Data.SqlDbType.NVarChar, 446),
                    new SqlMetaData("[SID]", System.Data.SqlDbType.VarChar, 184),
                    new SqlMetaData("[Trustee_Type]", System.Data.SqlDbType.TinyInt),
                    new SqlMetaData("[Trustee_Name]", System.Data.SqlDbType.NVarChar, 256),
                    new SqlMetaData("[Trustee_DisplayName]", System.Data.SqlDbType.NVarChar, 256),
                    new SqlMetaData("[Allow_Rights]", System.Data.SqlDbType.TinyInt),
                    new SqlMetaData("[Deny_rights]", System.Data.SqlDbType.TinyInt),
                };

                // CLR types for the columns, aligned by index with schema: string for the text
                // columns and byte for the three TinyInt columns.
                cSharpSchema = new System.Type[]{
                    typeof(string),
                    typeof(string),
                    typeof(string),
                    typeof(string),
                    typeof(byte),
                    typeof(string),
                    typeof(string),
                    typeof(byte),
                    typeof(byte),
                };
            }

            protected override SqlMetaData[] GetFieldMetaData()
            {
                return schema;
            }

            public override bool HasRows => hasRowsField;

            public override bool IsClosed => isClosedField;

            public override void Close()
            {
                enumerator.Dispose();
                isClosedField = true;
            }

            /// <summary>
            /// With two items, Read returns true, true, then false, and only that last call sets
            /// HasRows to false.
            /// </summary>
            public override bool Read()
            {
                if (enumerator.MoveNext())
                {
                    this.Record = CreateResourceRecord(enumerator.Current);

                    return true;
                }

                hasRowsField = false;

                return false;
            }

            protected override System.Type[] GetFieldTypes()
            {
                return cSharpSchema;
            }

            /// <summary>
            /// Values follow the schema's order. For example, Trustee.Type, a byte, lands in column
            /// 4 (counting from 0), which is TinyInt.
            /// </summary>
            private SqlDataRecord CreateResourceRecord(AicResourceAccess aicResourceAccess)
            {
                return CreateRecord(new object[]{
                                aicResourceAccess.Resource.Type,
                                aicResourceAccess.Resource.Path,
                                aicResourceAccess.Resource.Uri,
                                aicResourceAccess.Trustee.ObjectSid,
                                aicResourceAccess.Trustee.Type,
                                aicResourceAccess.Trustee.Name,
                                aicResourceAccess.Trustee.DisplayName,
                                aicResourceAccess.Rights.Allow,
                                aicResourceAccess.Rights.Deny,
                });
            }
        }
    }
}
