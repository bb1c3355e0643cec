// Stands in for ODP.NET's Oracle.DataAccess.Client.OracleCommand. A command runs only on an open
// connection; since no connection opens here (see OracleConnection), every execution fails as
// ODP.NET's does on a closed connection.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection parameters = new OracleParameterCollection();

        public OracleCommand() { }

        public override string CommandText { get; set; } = string.Empty;

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public new OracleConnection Connection { get; set; }

        public new OracleParameterCollection Parameters => parameters;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (OracleConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }

        public override void Prepare() => EnsureOpen();

        public override int ExecuteNonQuery()
        {
            EnsureOpen();
            throw new NotSupportedException();
        }

        public override object ExecuteScalar()
        {
            EnsureOpen();
            throw new NotSupportedException();
        }

        public new OracleDataReader ExecuteReader() => (OracleDataReader)ExecuteDbDataReader(CommandBehavior.Default);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            EnsureOpen();
            throw new NotSupportedException();
        }

        protected override DbParameter CreateDbParameter() => new OracleParameter();

        private void EnsureOpen()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");
        }
    }
}
