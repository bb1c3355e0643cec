// Part of sessioninterfaces, missing from the tree and written from its callers, the change-reporter
// providers' session importers (093, 027): the sessions of a managed object in the product's SQL Server
// reporting database, read and deleted through the database's stored procedures (the names 069's later
// DatabaseOperator calls). The database schema is not in the tree; without a SQL Server the calls fail.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepSession
    {
        public ConfRepSession(DateTime sessionDate)
        {
            SessionDate = sessionDate;
        }

        /// <summary>The session's time (UTC).</summary>
        public DateTime SessionDate { get; }
    }

    public partial class ConfRepGeneralWorkflow
    {
        protected readonly string connectionString;
        protected readonly string managedObject;

        public ConfRepGeneralWorkflow(string connectionString, string managedObject)
        {
            this.connectionString = connectionString;
            this.managedObject = managedObject;
        }

        /// <summary>The times of the managed object's sessions of a product in the database.</summary>
        public List<DateTime> GetAvailableSessionsDateTime(int productCode)
        {
            List<DateTime> result = new List<DateTime>();
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = Procedure(connection, "CONF_REP_GetAvailableSessionsByProductCode", productCode))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        result.Add(reader.GetDateTime(0));
            }
            return result;
        }

        public void DeleteSession(ConfRepSession session, int productCode)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = Procedure(connection, "CONF_REP_DeleteSessionByProductCode", productCode))
            {
                command.Parameters.Add("@Session_Date", SqlDbType.DateTime).Value = session.SessionDate;
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        protected SqlCommand Procedure(SqlConnection connection, string name, int productCode)
        {
            SqlCommand command = new SqlCommand(name, connection) { CommandType = CommandType.StoredProcedure };
            command.Parameters.Add("@Managed_Object", SqlDbType.NVarChar).Value = managedObject;
            command.Parameters.Add("@Product_Code", SqlDbType.Int).Value = productCode;
            return command;
        }
    }
}
