/*
 * Loads data object rows from dc_core for a set of page ids and returns them as a set.
 * ReadDataObjects clears the shared result set and hands the ids to the base page filter reader.
 * OnRead, given the base reader's transaction, selects the configured fields for the pages loaded
 * into #num and converts each row through the record convertor.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;

namespace Ellavan.DataClassification.Core
{
    internal class DataDiscoveryDataObjectsReader : DataDiscoverySqlPageFilterReader
    {
        private IDataRecordConvertor dataRecordConvertor;
        private HashSet<DataClassificationObject> objects;
        private readonly IDataObjectsSqlDataRecordFields dataObjectsSqlDataRecordFields;

        public DataDiscoveryDataObjectsReader(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource, SqlConnection connection, IDataRecordConvertor dataRecordConvertor, ILogWriter logWriter, IDataObjectsSqlDataRecordFields dataObjectsSqlDataRecordFields)
            : base(configuration, cancellationSource, connection, logWriter)
        {
            this.DataRecordConvertor = dataRecordConvertor;
            this.dataObjectsSqlDataRecordFields = dataObjectsSqlDataRecordFields;
            // The set is created once and reused: each ReadDataObjects call clears and refills the
            // same instance, so a set returned earlier is emptied by the next call.
            this.Objects = new HashSet<DataClassificationObject>(new DataObjectStateEqualityComparer());
        }

        private IDataRecordConvertor DataRecordConvertor
        {
            get => this.dataRecordConvertor;
            set => this.dataRecordConvertor = value;
        }
        private HashSet<DataClassificationObject> Objects
        {
            get => this.objects;
            set => this.objects = value;
        }

        private IDataObjectsSqlDataRecordFields DataObjectsSqlDataRecordFields => this.dataObjectsSqlDataRecordFields;
        /// <summary>
        /// The query filters on the page ids that the base reader has loaded into #num.
        /// </summary>
        private string QueryGetDataObjects => $@"SELECT {DataObjectsSqlDataRecordFields.ConvertTo()} FROM dc_core WHERE page_id IN (SELECT num FROM #num)";

        public HashSet<DataClassificationObject> ReadDataObjects(IEnumerable<int> pageIds)
        {
            Objects.Clear();
            this.Read(pageIds);
            // The caller receives the internal instance itself, not a copy.
            return Objects;
        }

        protected override void OnRead(SqlTransaction transaction)
        {
            this.FilterDataObjects(transaction);
        }

        private void FilterDataObjects(SqlTransaction transaction)
        {
            SqlDataReader reader = null;
            DataClassificationObject item = null;

            using (var cmdCreator = new SqlCommandCreator())
            {
                var cmd = cmdCreator.Create(this.Connection, this.QueryGetDataObjects, this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                cmd.Transaction = transaction;
                using (reader = cmd.ExecuteReader())
                {
                    while (base.Read(reader))
                    {
                        // The index passed in is the count of objects already in the set. Example:
                        // after three distinct objects, the fourth row gets 3. A row that the
                        // comparer treats as a duplicate is not added, so the row after it gets
                        // the same index again.
                        item = this.GetDataObjectsFrom(reader, this.Objects.Count);
                        this.Objects.Add(item);
                    }
                }
            }
        }

        private DataClassificationObject GetDataObjectsFrom(System.Data.IDataRecord dataRecord, int objectCount)
        {
            // The convertor receives the whole configuration along with the record and the index.
            return this.DataRecordConvertor.ConvertTo(this.Configuration, dataRecord, objectCount);
        }
    }
}
