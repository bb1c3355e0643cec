// The rest of DatabaseNameResolver, lost from the decompiled tree and written from its caller (Flush): the
// instance's databases, by id, with the time each was created (an event older than that is not named).
using System;
using System.Data.SqlClient;
using Ellavan.SQLA.Library.DatabaseManagment;

internal sealed partial class DatabaseNameResolver
{
    private void LoadDatabases()
    {
        var loaded = new System.Collections.Generic.Dictionary<int, DatabaseInfo>();
        using (ISqlConnectionWrapper cw = connectionFactory.CreateConnection(server))
        {
            cw.Open();
            using (var command = new SqlCommand("SELECT [database_id], [name], [create_date] FROM sys.databases", cw.SqlConnection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    int id = ReadValue<int>(reader["database_id"]);
                    loaded[id] = new DatabaseInfo(id, ReadValue<string>(reader["name"]), ReadValue<DateTime>(reader["create_date"]));
                }
            }
        }
        databases = loaded;
    }
}
