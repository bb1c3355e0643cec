// Written from its caller (002 TaskService: App.Request.RemoveExpiredAccess(), every pass; TaskService
// imports this namespace): the request module's removal of expired access. A granted request
// (AccessRequest, Status 'Granted') whose ExpiryDate has passed loses its access: the account is taken
// out of the Active Directory group it was granted (ResourceName), then the request is marked 'Expired'.
// A request without ExpiryDate never expires.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using AccessInformationCenter.Model;

namespace AccessInformationCenter.Web.Views.RequestModule
{
    public class RequestService
    {
        /// <summary>
        /// A database or directory error is thrown to the caller; the requests handled before it stay
        /// marked.
        /// </summary>
        public void RemoveExpiredAccess()
        {
            using (SqlConnection connection = Database.Open())
            {
                var expired = new List<Tuple<int, string, string>>();
                using (var command = new SqlCommand(
                    "SELECT Id, AccountName, ResourceName FROM " + Database.TableName +
                    " WHERE Status = @status AND ExpiryDate IS NOT NULL AND ExpiryDate <= @now", connection))
                {
                    command.Parameters.AddWithValue("@status", Database.StatusGranted);
                    command.Parameters.AddWithValue("@now", DateTime.Now);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            expired.Add(Tuple.Create(reader.GetInt32(0), reader.GetString(1), reader.GetString(2)));
                        }
                    }
                }

                foreach (Tuple<int, string, string> request in expired)
                {
                    using (var context = new PrincipalContext(ContextType.Domain))
                    using (GroupPrincipal group = GroupPrincipal.FindByIdentity(context, request.Item3))
                    {
                        if (group != null && group.Members.Remove(context, IdentityType.SamAccountName, request.Item2))
                        {
                            group.Save();
                        }
                    }
                    using (var command = new SqlCommand(
                        "UPDATE " + Database.TableName + " SET Status = @status WHERE Id = @id", connection))
                    {
                        command.Parameters.AddWithValue("@status", Database.StatusExpired);
                        command.Parameters.AddWithValue("@id", request.Item1);
                        command.ExecuteNonQuery();
                    }
                    LogWriter.Write(LogWriter.LogLevel.Info, "Expired access of {0} to {1} removed",
                        new object[] { request.Item2, request.Item3 });
                }
            }
        }
    }
}
