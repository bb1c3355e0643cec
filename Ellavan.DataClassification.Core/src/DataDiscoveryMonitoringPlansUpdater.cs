/*
 * Keeps monitoring plans and their items, stored in two SQL tables, in step with plans supplied by
 * the caller. Insert writes plans and then their flattened items as batched, parameterized
 * multi-row INSERT statements. Delete empties both tables, and Read rebuilds plan objects from a
 * left join of the two tables. Update passes each plan's Guid and Name to a rename stored
 * procedure as a table-valued parameter. Every command runs on the one connection given to the
 * constructor with the configured matching command timeout, and table and procedure names come
 * from the names accessor.
 */
using Ellavan.AuditCore.ConfigServer;
using Ellavan.CommonAPI.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    internal class DataDiscoveryMonitoringPlansUpdater : IDataDiscoveryMonitoringPlansUpdater
    {
        /// <summary>
        /// Only stores its dependencies; nothing here opens the connection or touches the database.
        /// </summary>
        public DataDiscoveryMonitoringPlansUpdater(
            DataDiscoveryConfiguration configuration,
            CommonAPI.Interfaces.ICancellationSource cancellationSource,
            SqlConnection connection, 
            Guid searcherGuid,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            IDataDiscoveryTableNamesAccessor namesAccessor,
            CommonAPI.Interfaces.ILogWriter logWriter)
        {
            this.Configuration = configuration;
            this.CancellationSource = cancellationSource;
            this.Connection = connection;
            this.searcherGuid = searcherGuid;
            this.supportedMonitoringPlanItemTypes = supportedMonitoringPlanItemTypes;
            this.namesAccessor = namesAccessor;
            this.logWriter = logWriter;
        }

        private SqlConnection Connection { get; set; }

        private DataDiscoveryConfiguration Configuration { get; set; }

        private CommonAPI.Interfaces.ICancellationSource CancellationSource { get; set; }

        private Guid searcherGuid { get; }

        private IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes { get; }

        private IDataDiscoveryTableNamesAccessor namesAccessor { get; }

        private CommonAPI.Interfaces.ILogWriter logWriter { get; }

        /// <summary>
        /// Each plan or item row uses four parameters, so a full batch of 500 sends 2000
        /// parameters, which stays under SQL Server's limit of 2100 per command.
        /// </summary>
        private const int InsertBatchSize = 500;

        /// <summary>
        /// Doubled braces survive interpolation as a literal {0}, which string.Format later fills
        /// with the row tuples built by GetMonitoringPlanInsertQuery; the VALUES table lets one
        /// statement insert a whole batch.
        /// </summary>
        private string InsertMonitoringPlanQuery =>
            $@"INSERT [{namesAccessor.MonitoringPlansTableName}] (Id, Name, [Database], Guid) " +
                $@"SELECT Id, Name, [Database], Guid FROM (VALUES {{0}}) AS tmp (Id, Name, [Database], Guid)";

        private string DeleteAllMonitoringPlanItemsQuery =>
            $@"DELETE {namesAccessor.MonitoringPlanItemsTableName}";

        private string DeleteAllMonitoringPlansQuery =>
            $@"DELETE {namesAccessor.MonitoringPlansTableName}";

        /// <summary>
        /// The left outer join returns one row per plan and item pair, and a single row with NULL
        /// item columns for a plan that has no items; ReadMonitoringPlans merges these rows back
        /// together by plan Id.
        /// </summary>
        private string ReadMonitoringPlansQuery =>
            $@"SELECT plans.Id as PlanId, " +
                $@"plans.Name as PlanName, " +
                $@"plans.[Database] as PlanDatabase, " +
                $@"plans.Guid as PlanGuid, " +
                $@"items.Id as PlanItemId, " +
                $@"items.Type as PlanItemType, " +
                $@"items.Value as PlanItemValue " +
                $@"FROM [{namesAccessor.MonitoringPlansTableName}] plans LEFT OUTER JOIN " +
                $@"[{namesAccessor.MonitoringPlanItemsTableName}] items " +
                $@"on plans.Id = " +
                $@"items.MonitoringPlanId";

        /// <summary>
        /// Uses the same VALUES batching as the plan insert and is filled by
        /// GetMonitoringPlanItemInsertQuery.
        /// </summary>
        private string RenameMonitoringPlanItemsInsertionQuery =>
            $@"INSERT [{namesAccessor.MonitoringPlanItemsTableName}] " +
                $@"(Id, Value, MonitoringPlanId, Type) " +
                $@"SELECT Id, Value, MonitoringPlanId, Type FROM (VALUES {{0}}) " +
                $@"AS tmp (Id, Value, MonitoringPlanId, Type)";

        /// <summary>
        /// The input is materialized once because it is walked twice, first for plans and then for
        /// items. Plans are inserted before items, and each item row carries its plan's
        /// MonitoringPlanId.
        /// </summary>
        public void Insert(IEnumerable<MonitoringPlan> plans)
        {
            List<MonitoringPlan> planList = plans.ToList();

            foreach (List<MonitoringPlan> batch in SplitIntoBatches(planList))
            {
                ExecuteInsertQuery(GetMonitoringPlanInsertQuery(batch),
                    command => AddMonitoringPlanParameters(command, batch));
            }

            foreach (List<MonitoringPlanItem> batch in SplitIntoBatches(ConvertTo(planList)))
            {
                ExecuteInsertQuery(GetMonitoringPlanItemInsertQuery(batch),
                    command => AddMonitoringPlanItemParameters(command, batch));
            }
        }

        /// <summary>
        /// An empty query means an empty batch and is skipped. The parameter callback runs on the
        /// newly created command before execution, so its parameter names match the placeholders of
        /// that same batch's query text.
        /// </summary>
        private void ExecuteInsertQuery(string query, Action<SqlCommand> addParameters)
        {
            if (string.IsNullOrEmpty(query))
            {
                return;
            }

            using (var cmdCreator = new SqlCommandCreator())
            {
                SqlCommand command = cmdCreator.Create(Connection, query,
                    Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                addParameters(command);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Yields lists of up to InsertBatchSize elements in source order, starting a fresh list
        /// after each yield so a batch already handed out is never changed. For 1201 elements it
        /// yields batches of 500, 500 and 201; for none it yields nothing.
        /// </summary>
        private static IEnumerable<List<T>> SplitIntoBatches<T>(IEnumerable<T> source)
        {
            var batch = new List<T>(InsertBatchSize);
            foreach (T element in source)
            {
                batch.Add(element);
                if (batch.Count == InsertBatchSize)
                {
                    yield return batch;
                    batch = new List<T>(InsertBatchSize);
                }
            }

            if (batch.Count > 0)
            {
                yield return batch;
            }
        }

        private static void AddMonitoringPlanParameters(SqlCommand command, IList<MonitoringPlan> monitoringPlans)
        {
            for (int index = 0; index < monitoringPlans.Count; index++)
            {
                MonitoringPlan monitoringPlan = monitoringPlans[index];
                command.Parameters.Add($"@Id{index}", SqlDbType.Int).Value = monitoringPlan.Id;
                command.Parameters.Add($"@Name{index}", SqlDbType.NVarChar).Value =
                    (object)monitoringPlan.Name ?? DBNull.Value;
                command.Parameters.Add($"@Database{index}", SqlDbType.NVarChar).Value =
                    (object)monitoringPlan.Database.Database ?? DBNull.Value;
                command.Parameters.Add($"@Guid{index}", SqlDbType.UniqueIdentifier).Value = monitoringPlan.Guid;
            }
        }

        /// <summary>
        /// The item Type is translated to its integer code through supportedMonitoringPlanItemTypes
        /// before it is stored.
        /// </summary>
        private void AddMonitoringPlanItemParameters(SqlCommand command, IList<MonitoringPlanItem> monitoringPlanItems)
        {
            for (int index = 0; index < monitoringPlanItems.Count; index++)
            {
                MonitoringPlanItem monitoringPlanItem = monitoringPlanItems[index];
                command.Parameters.Add($"@Id{index}", SqlDbType.Int).Value = monitoringPlanItem.Id;
                command.Parameters.Add($"@Value{index}", SqlDbType.NVarChar).Value =
                    (object)monitoringPlanItem.Value ?? DBNull.Value;
                command.Parameters.Add($"@MonitoringPlanId{index}", SqlDbType.Int).Value =
                    monitoringPlanItem.MonitoringPlanId;
                command.Parameters.Add($"@Type{index}", SqlDbType.Int).Value =
                    Convert2MonitoringPlanItemType(monitoringPlanItem);
            }
        }

        /// <summary>
        /// Items are removed before plans, so no item row is left pointing at a plan that has
        /// already been deleted.
        /// </summary>
        public void Delete()
        {
            SqlCommandCreator.ExecuteSqlQuery(Connection, DeleteAllMonitoringPlanItemsQuery,
                Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
            SqlCommandCreator.ExecuteSqlQuery(Connection, DeleteAllMonitoringPlansQuery,
                Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
        }

        public IEnumerable<MonitoringPlan> Read()
        {
            return ReadMonitoringPlans();
        }

        /// <summary>
        /// Only runs the rename stored procedure; no rows are inserted or deleted here.
        /// </summary>
        public void Update(IEnumerable<MonitoringPlan> currentMonitoringPlans)
        {
            RenameMonitoringPlans(currentMonitoringPlans);
        }

        /// <summary>
        /// Flattens plans to items across every data source of every plan, in plan order; Insert
        /// uses it to build the item batches.
        /// </summary>
        public static IEnumerable<MonitoringPlanItem> ConvertTo(IEnumerable<MonitoringPlan> plans)
        {
            return plans.SelectMany(plan => plan.DataSources).SelectMany(dataSource => dataSource.Items);
        }

        private string GetMonitoringPlanInsertQuery(IEnumerable<MonitoringPlan> monitoringPlans)
        {
            string values = string.Join(",", monitoringPlans.Select((monitoringPlan, index) =>
                $@"(@Id{index}, @Name{index}, @Database{index}, @Guid{index})").ToArray());

            if (!monitoringPlans.Any())
            {
                return string.Empty;
            }

            return string.Format(InsertMonitoringPlanQuery, values);
        }

        /// <summary>
        /// An empty input joins to an empty string, which is returned as is so that the insert is
        /// skipped.
        /// </summary>
        private string GetMonitoringPlanItemInsertQuery(IEnumerable<MonitoringPlanItem> monitoringPlanItems)
        {
            string valuesSet = string.Join(",", monitoringPlanItems.Select((monitoringPlanItem, index) =>
                $@"(@Id{index}, @Value{index}, @MonitoringPlanId{index}, @Type{index})").ToArray());

            if (!string.IsNullOrEmpty(valuesSet))
            {
                return string.Format(RenameMonitoringPlanItemsInsertionQuery, valuesSet);
            }

            return string.Empty;
        }

        /// <summary>
        /// Each row becomes a temporary plan with at most one item. The first row for a plan Id is
        /// kept as the result plan, and later rows only add their item to it. For plan 7 with items
        /// 11 and 12, the first row stores plan 7 with item 11 and the second appends item 12. The
        /// reader is consumed fully before the result is returned.
        /// </summary>
        private IEnumerable<MonitoringPlan> ReadMonitoringPlans()
        {
            logWriter.TraceInformation("Search for counters set on Monitoring Plan before its name or database change.");

            var idMonitoringPlanKeyValues = new Dictionary<int, MonitoringPlan>();

            using (var resultCreator = new SqlCommandCreator())
            {
                using (var reader = resultCreator.Create(this.Connection, ReadMonitoringPlansQuery,
                    Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MonitoringPlan temporaryStoredMonitoringPlan = ReadMonitoringPlan(reader);

                        if (!idMonitoringPlanKeyValues.ContainsKey(temporaryStoredMonitoringPlan.Id))
                        {
                            idMonitoringPlanKeyValues.Add(temporaryStoredMonitoringPlan.Id, temporaryStoredMonitoringPlan);
                        }

                        MonitoringPlan readMonitoringPlan = idMonitoringPlanKeyValues[temporaryStoredMonitoringPlan.Id];
                        // ReadMonitoringPlan always builds exactly one data source, so First finds
                        // it; FirstOrDefault yields null for a plan row that has no item.
                        MonitoringPlanItem temporaryReadMonitoringPlanItem =
                            temporaryStoredMonitoringPlan.DataSources.First().Items.FirstOrDefault();

                        // An item whose Id is already present in the plan is not added a second
                        // time.
                        if (temporaryReadMonitoringPlanItem != null &&
                            !IsPluginMonitoringPlanItemStored(readMonitoringPlan, temporaryReadMonitoringPlanItem))
                        {
                            MonitoringPlanDataSource dataSource = readMonitoringPlan.DataSources.First();
                            // The items are copied into a new list with the new item appended,
                            // because ReadMonitoringPlan builds them as a fixed-size array.
                            dataSource.Items = new List<MonitoringPlanItem>(dataSource.Items) { temporaryReadMonitoringPlanItem };
                        }
                    }

                    return idMonitoringPlanKeyValues.Select(x => x.Value);
                }
            }
        }

        /// <summary>
        /// Compares by item Id across all of the plan's data sources.
        /// </summary>
        private bool IsPluginMonitoringPlanItemStored(
            MonitoringPlan plan,
            MonitoringPlanItem item)
        {
            return plan.DataSources.SelectMany(x => x.Items).Any(x => x.Id.Equals(item.Id));
        }

        /// <summary>
        /// Every column is cast directly; a row whose item columns are NULL, because the left join
        /// finds the plan with no items, gets an empty item list.
        /// </summary>
        private MonitoringPlan ReadMonitoringPlan(IDataRecord record)
        {
            var monitoringPlan = new MonitoringPlan
            {
                Id = (int)record[SQLResource.SQLReaderRuleMatchedColPlanId],
                Name = (string)record[SQLResource.SQLReaderPlanName],
                Database = new MonitoringPlanDatabase
                {
                    Database = (string)record[SQLResource.SQLReaderPlanDatabase]
                },
                Guid = (Guid)record[SQLResource.SQLReaderPlanGuid]
            };

            var dataSources = new List<MonitoringPlanDataSource>();
            // The data source Type is the searcher Guid given to the constructor. Whether an item
            // exists depends on the SQLReaderRuleMatchedColRuleId column being DBNull.
            MonitoringPlanDataSource dataSource = new MonitoringPlanDataSource
            {
                Type = searcherGuid,
                Items = record[SQLResource.SQLReaderRuleMatchedColRuleId] is DBNull
                ? new MonitoringPlanItem[0]
                : new[]
                {
                    new MonitoringPlanItem
                    {
                        // The stored integer type is turned back into its string form, the reverse
                        // of the overload used when writing items.
                        Type = Convert2MonitoringPlanItemType((int)record[SQLResource.SQLReaderConMatchedColRuleName]),
                        MonitoringPlanId = (int)record[SQLResource.SQLReaderRuleMatchedColPlanId],
                        Id = (int)record[SQLResource.SQLReaderRuleMatchedColRuleId],
                        Value = (string)record[SQLResource.SQLReaderPlanItemValue]
                    }
                }
            };

            dataSources.Add(dataSource);
            monitoringPlan.DataSources = dataSources;

            return monitoringPlan;
        }

        private int Convert2MonitoringPlanItemType(MonitoringPlanItem item)
        {
            return supportedMonitoringPlanItemTypes.ConvertTo(item);
        }

        private string Convert2MonitoringPlanItemType(int type)
        {
            return supportedMonitoringPlanItemTypes.ConvertTo(type);
        }

        /// <summary>
        /// The input is materialized so that the emptiness check and CreateDataTable each enumerate
        /// the same list. When there are no plans, the procedure is not called.
        /// </summary>
        private void RenameMonitoringPlans(IEnumerable<MonitoringPlan> currentMonitoringPlans)
        {
            currentMonitoringPlans = currentMonitoringPlans.ToList();
            if (!currentMonitoringPlans.Any())
            {
                return;
            }

            logWriter.TraceInformation("Applying co valid data after reading all the plans");
            using (var cmdCreator = new SqlCommandCreator())
            {
                SqlCommand command = cmdCreator.Create(Connection, namesAccessor.RenameMonitoringPlansProcedureName,
                    Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                // The plans are sent as one structured table-valued parameter, together with the
                // auditor Id taken from the names accessor.
                command.CommandType = CommandType.StoredProcedure;

                SqlCommandCreator.AddSqlParameter(command, SQLResource.SQLParameterMonitoringPlans,
                    SqlDbType.Structured, CreateDataTable(currentMonitoringPlans));
                SqlCommandCreator.AddSqlParameter(command, SQLResource.SQLParameterAuditorID, SqlDbType.Int,
                    this.namesAccessor.StoredProcedureParameterAuditorID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds a table named SQLMonitoringPlanNameType with two columns, Guid then Name, whose
        /// names reuse the reader column constants. The order matters because SqlClient maps a
        /// DataTable to a structured parameter by column position. Case-sensitive comparison and
        /// the invariant culture keep string handling independent of the machine's locale.
        /// </summary>
        private DataTable CreateDataTable(IEnumerable<MonitoringPlan> currentMonitoringPlans)
        {
            var dataTable = new DataTable(SQLResource.SQLMonitoringPlanNameType)
            {
                CaseSensitive = true,
                Locale = System.Globalization.CultureInfo.InvariantCulture
            };

            var columnGuid = new DataColumn
            {
                DataType = typeof(Guid),
                ColumnName = SQLResource.SQLReaderPlanGuid
            };

            var columnName = new DataColumn
            {
                DataType = typeof(string),
                ColumnName = SQLResource.SQLReaderPlanName
            };

            dataTable.Columns.Add(columnGuid);
            dataTable.Columns.Add(columnName);

            foreach (var plan in currentMonitoringPlans)
            {
                FillDataTable(dataTable, plan);
            }

            return dataTable;
        }

        private void FillDataTable(DataTable dataTable, MonitoringPlan plan)
        {
            // Each plan gives one row, and only its Guid and Name are copied; Id, database and
            // items are not sent.
            DataRow row = dataTable.NewRow();
            row[SQLResource.SQLReaderPlanGuid] = plan.Guid;
            row[SQLResource.SQLReaderPlanName] = plan.Name;
            dataTable.Rows.Add(row);
        }
    }
}
