/*
 * Builds SQL text by interpolation. String values pass through EscapeLiteral, which doubles single
 * quotes so that O'Neil becomes O''Neil and stays inside its quoted literal. Numeric values such
 * as productCode are inserted as they are.
 */
namespace Ellavan.O365.Teams.SIT.Database
{
    public static class Queries
    {

        public static string GetDatabaseMirroringRole(string dbName)
        {
            return $"SELECT mirroring_role_desc FROM sys.database_mirroring WHERE DB_NAME(database_id) = '{EscapeLiteral(dbName)}'";
            
        }

        public static string GetDatabaseVersion()
        {
            return "SELECT variable_value FROM performance_schema.global_variables WHERE variable_name='version'";
        }

        public static string GetSessionItems(string mpId, int productCode)
        {
            // Returns item id and name in that column order, which DbOperator.GetSessionItems
            // reads by position. Only sessions in states 1 and 3 for the given plan and product
            // are included.
            return $@"SELECT [sit_item].[item_id], [sit_item].[name]
                                FROM [sit_item]
                                JOIN [session] ON [session].[session_id] = [sit_item].[session_id]
                                WHERE [session_state] IN (1, 3)
                                AND [monitoring_plan_id] = '{EscapeLiteral(mpId)}'
                                AND [product_code] = {productCode} ";

        }

        public static string UpdateSessionDateTime(string sessionId, string dateTime)
        {
            // The WHERE clause only lets last_update_time move forward: a value equal to or older
            // than the stored one updates nothing.
            return "UPDATE [dbo].[session] " +
                   $"SET [last_update_time] = CAST('{EscapeLiteral(dateTime)}' as datetime2) " +
                   $"WHERE [last_update_time] < CAST('{EscapeLiteral(dateTime)}' as datetime2) " +
                   $"AND [session_state] IN (1, 3) and [session_id] = {sessionId}";
        }

        private static string EscapeLiteral(string value)
        {
            // Null input returns null, which interpolation renders as empty text.
            return value?.Replace("'", "''");
        }
    }
}
