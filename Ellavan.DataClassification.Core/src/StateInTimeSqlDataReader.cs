/*
 * Reads rows of the StateInTimeOutput table from the SIT database into sets of SitDataObject, one
 * TargetObjectId range per call. Open must run before Read, since Read uses the connection Open
 * creates. Dispose closes that connection if one was opened.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.AuditCore.Configuration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    internal class StateInTimeSqlDataReader : IStateInTimeDataReader
    {
        private SqlConnection Connection { get; set; }
        private DataDiscoveryConfiguration Configuration { get; set; }

        public StateInTimeSqlDataReader(DataDiscoveryConfiguration configuration)
        {
            Configuration = configuration;
        }

        public void Open()
        {
            Connection = new SqlConnection(GetConnectionString());
            Connection.Open();
        }


        public HashSet<SitDataObject> Read(int lowerRecord, int higherRecord)
        {
            return ReadSitTable(Connection, lowerRecord, higherRecord);
        }

        private HashSet<SitDataObject> ReadSitTable(SqlConnection connection, int lowerRecord, int higherRecord)
        {
            // Rows that SitDataObjectEqualityComparer judges equal collapse into one entry, so the
            // set can hold fewer items than rows read.
            var result = new HashSet<SitDataObject>(new SitDataObjectEqualityComparer());

            // Both bounds are inclusive: lowerRecord 1 and higherRecord 100 read TargetObjectId 1
            // through 100.
            var query =
                $"SELECT * FROM StateInTimeOutput WHERE [TargetObjectId] >= {lowerRecord} AND [TargetObjectId] <= {higherRecord}";
            using (var commandProvider = new SqlCommandCreator())
            using (var reader = commandProvider.Create(connection, query, Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteReader())
            {
                while (reader.Read())
                {
                    var dataObject = ReadSitDataObject(reader);
                    result.Add(dataObject);
                }

                return result;
            }
        }

        /// <summary>
        /// Reads columns by position, so it depends on the column order of StateInTimeOutput, since
        /// the query selects every column. A null parent becomes 0, and a type value of 0 maps to
        /// Folder while any other value maps to File.
        /// </summary>
        private SitDataObject ReadSitDataObject(SqlDataReader reader)
        {
            return new SitDataObject
            {
                Index = (long)reader[0],
                ObjectId = (int)reader[1],
                ParentId = reader[2] == System.DBNull.Value ? 0 : (int)reader[2],
                ObjectPath = reader[3] as string,
                Type = (int)reader[4] == 0 ? DataObjectType.Folder : DataObjectType.File,
                MonitoringPlanName = reader[5] as string,
                ItemName = reader[6] as string
            };
        }

        /// <summary>
        /// Targets the SIT database name from DataClassificationDatabaseConstants, using the
        /// auditor connection settings.
        /// </summary>
        private string GetConnectionString()
        {
            return SqlConnectionCreator.Create(Configuration.UserConfiguration.EllavanAuditorSettings.Connection, DataClassificationDatabaseConstants.SitDatabaseName);
        }

        public void Dispose()
        {
            Connection?.Close();
        }
    }
}
