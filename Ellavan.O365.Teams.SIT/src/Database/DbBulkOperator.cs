using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.SIT.Database
{
    /// <summary>
    /// Bulk saves the session tables (SessionTablesUploader) through SqlBulkCopy, each DataTable
    /// into the database table of its name, column by column name, on one connection that
    /// InitBulkOperation opens as the impersonated account and EndBulkOperation closes.
    /// </summary>
    public class DbBulkOperator : IBulkDatabaseOperator
    {
        private readonly SqlConnection _connection;
        private readonly IImpersonator _impersonator;
        private readonly TimeSpan _operationTimeout;

        public DbBulkOperator(string connectionString, IImpersonator impersonator, TimeSpan operationTimeout)
        {
            _connection = new SqlConnection(connectionString);
            _impersonator = impersonator;
            _operationTimeout = operationTimeout;
        }

        public void InitBulkOperation()
        {
            _impersonator.Impersonate(() => DbConnectionHelper.Open(_connection));
        }

        public void BulkSave(IEnumerable<DataTable> tables)
        {
            foreach (var table in tables)
            {
                try
                {
                    _impersonator.Impersonate(() =>
                    {
                        using (var bulkCopy = new SqlBulkCopy(_connection))
                        {
                            bulkCopy.DestinationTableName = table.TableName;
                            bulkCopy.BulkCopyTimeout = Convert.ToInt32(_operationTimeout.TotalSeconds);
                            foreach (DataColumn column in table.Columns)
                            {
                                bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                            }
                            bulkCopy.WriteToServer(table);
                        }
                    });
                }
                catch (Exception e)
                {
                    throw new DbOperationException(e, "Bulk save into " + table.TableName);
                }
            }
        }

        public void EndBulkOperation()
        {
            DbConnectionHelper.Close(_connection);
        }

        public void Dispose()
        {
            DbConnectionHelper.Close(_connection);
            _connection.Dispose();
        }
    }
}
