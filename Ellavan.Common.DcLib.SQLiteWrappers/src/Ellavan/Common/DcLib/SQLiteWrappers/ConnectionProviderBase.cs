using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public abstract class ConnectionProviderBase : IConnectionProvider
    {
        protected DbConnectionSettings connSet;

        public ConnectionProviderBase(DbConnectionSettings connSet)
        {
            this.connSet = connSet;
        }

        public virtual SQLiteConnection CreateConnection()
        {
            SQLiteConnection result = null;
            try
            {
                var newConn = new SQLiteConnection(connSet.ConnString);
                result = newConn;
                newConn.Open();
                newConn.DefaultTimeout = connSet.DefautRetryTimeout;
                ApplyPragmas(newConn, connSet.PragmaList);
            }
            catch (Exception)
            {
                if (result != null)
                    result.Dispose();
                throw;
            }

            return result;
        }

        protected virtual void ApplyPragmas(SQLiteConnection conn, IDictionary<string, string> pragmaList)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(conn))
            {
                foreach (var pragma in pragmaList.Keys)
                {
                    cmd.CommandText = ConstructPragma(pragma, pragmaList[pragma]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static string ConstructPragma(string name, string value)
        {
            return string.Format("PRAGMA {0}={1};", name, value);
        }

        public static string ConstructPragma(string name)
        {
            return string.Format("PRAGMA {0};", name);
        }
    }
}
