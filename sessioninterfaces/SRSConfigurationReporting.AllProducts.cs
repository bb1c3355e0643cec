// Part of sessioninterfaces' ConfRepGeneralWorkflow (see SRSConfigurationReporting.cs): the session list
// that the AD change reporter's importer (027) falls back to when the one by product code fails (a
// database that keeps no product codes).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public partial class ConfRepGeneralWorkflow
    {
        /// <summary>The times of the managed object's sessions in the database, whatever their product.</summary>
        public List<DateTime> GetAvailableSessionsDateTime()
        {
            List<DateTime> result = new List<DateTime>();
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand("CONF_REP_GetAvailableSessions", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.Add("@Managed_Object", SqlDbType.NVarChar).Value = managedObject;
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        result.Add(reader.GetDateTime(0));
            }
            return result;
        }
    }
}
