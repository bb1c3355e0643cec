// Part of Ellavan.SQLA.Library, missing from the tree and written from its callers (152 EventsLibrary:
// SqlTraceReader, DatabaseNameResolver, TraceReaderHelper): a connection to an audited instance, opened by
// the caller, under the account the process runs as.
using System;
using System.Data.SqlClient;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    /// <summary>A connection to one instance; Open before using SqlConnection, dispose to close it.</summary>
    public interface ISqlConnectionWrapper : IDisposable
    {
        SqlConnection SqlConnection { get; }

        void Open();
    }

    public class ConnectionFactory
    {
        /// <summary>A new, not yet opened connection to the server's instance (its Name).</summary>
        public ISqlConnectionWrapper CreateConnection(IServer server)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server.Name,
                InitialCatalog = "master",
                IntegratedSecurity = true
            };
            return new SqlConnectionWrapper(new SqlConnection(builder.ConnectionString));
        }

        private sealed class SqlConnectionWrapper : ISqlConnectionWrapper
        {
            public SqlConnectionWrapper(SqlConnection connection)
            {
                SqlConnection = connection;
            }

            public SqlConnection SqlConnection { get; }

            public void Open()
            {
                SqlConnection.Open();
            }

            public void Dispose()
            {
                SqlConnection.Dispose();
            }
        }
    }
}
