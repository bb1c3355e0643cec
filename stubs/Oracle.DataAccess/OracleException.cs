// Stands in for ODP.NET's Oracle.DataAccess.Client.OracleException: the error number and the ORA- text.
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleException : DbException
    {
        internal OracleException(int number, string message) : base(message) { Number = number; }

        public int Number { get; }
    }
}
