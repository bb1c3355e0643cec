// Stands in for ODP.NET's Oracle.DataAccess.Client.OracleConnectionStringBuilder (the keys ODP.NET uses).
using System;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder() { }

        public OracleConnectionStringBuilder(string connectionString) { ConnectionString = connectionString ?? string.Empty; }

        public string DataSource { get => Get("Data Source"); set => this["Data Source"] = value; }

        public string UserID { get => Get("User Id"); set => this["User Id"] = value; }

        public string Password { get => Get("Password"); set => this["Password"] = value; }

        public string DBAPrivilege { get => Get("DBA Privilege"); set => this["DBA Privilege"] = value; }

        /// <summary>Seconds; ODP.NET's default is 15.</summary>
        public int ConnectionTimeout
        {
            get => TryGetValue("Connection Timeout", out var value) ? Convert.ToInt32(value) : 15;
            set => this["Connection Timeout"] = value;
        }

        private string Get(string key) => TryGetValue(key, out var value) ? Convert.ToString(value) : string.Empty;
    }
}
