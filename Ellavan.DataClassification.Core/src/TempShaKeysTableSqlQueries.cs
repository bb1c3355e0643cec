/*
 * Holds the SQL texts that create, fill and drop the session temporary SHA key table. Creation
 * must run on the same connection before the insert, since a # table lives only in its session.
 * The insert copies every SHA_KEY of one object's references, selected by @ObjectId, and the
 * IDENTITY column numbers the copied rows from 1.
 */
namespace Ellavan.DataClassification.Core
{
    internal static class TempShaKeysTableSqlQueries
    {
        public static readonly string SqlCreateTempShaKeysTableQuery = "CREATE TABLE #DataClassificationTempShaKeys(" +
                                                                         "\r\n[ItemID] [int] IDENTITY(1, 1) NOT NULL," +
                                                                         "\r\n[SHA_KEY] [nvarchar] (40) NULL)";

        public static readonly string SqlDropTempShaKeysTableQuery = "DROP TABLE #DataClassificationTempShaKeys";

        public static readonly string SqlInsertShaKeysQuery = "INSERT INTO #DataClassificationTempShaKeys ([SHA_KEY])" +
                                                              "\r\nSELECT [SHA_KEY]" +
                                                              "\r\nFROM DataClassificationReferences" +
                                                              "\r\nWHERE [ObjectID] = @ObjectId";
    }
}
