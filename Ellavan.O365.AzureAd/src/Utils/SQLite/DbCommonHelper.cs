using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;

namespace Ellavan.O365.AzureAd.Utils.SQLite
{
    internal static class DbCommonHelper
    {
        /// <summary>
        /// DateTimeKind is set to Utc so that DateTime values read through this connection come
        /// back marked as UTC.
        /// </summary>
        public static string MakeConnectionString(string dataSource)
        {
            SQLiteConnectionStringBuilder csBuilder = new SQLiteConnectionStringBuilder()
            {
                DataSource = dataSource,
                DateTimeKind = DateTimeKind.Utc
            };

            return csBuilder.ConnectionString;
        }

        /// <summary>
        /// Runs the command outside any transaction, because a null transaction is passed on.
        /// </summary>
        public static void ExecuteNonQuery(DbConnection cn, string sql)
        {
            ExecuteNonQuery(cn, null, sql);
        }

        public static void ExecuteNonQuery(DbConnection cn, DbTransaction transaction, string sql)
        {
            // An empty parameter array lets every overload share one code path; AddRange with zero
            // items adds nothing.
            ExecuteNonQuery(cn, transaction, sql, new DbParameter[0]);
        }

        /// <summary>
        /// The transaction must belong to cn, or be null; the command is disposed even if execution
        /// throws.
        /// </summary>
        public static void ExecuteNonQuery(DbConnection cn, DbTransaction transaction, string sql, params DbParameter[] dbParameters)
        {
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Transaction = transaction;

                cmd.Parameters.AddRange(dbParameters);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query produces no rows.
        /// </summary>
        public static object ExecuteScalar(DbConnection cn, DbTransaction transaction, string sql)
        {
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Transaction = transaction;

                return cmd.ExecuteScalar();
            }
        }

        public static object ExecuteScalar(DbConnection cn, DbTransaction transaction, string sql, params DbParameter[] dbParameters)
        {
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Transaction = transaction;
                cmd.Parameters.AddRange(dbParameters);

                return cmd.ExecuteScalar();
            }
        }
    }
}
